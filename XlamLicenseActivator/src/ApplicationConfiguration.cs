namespace XlamLicenseActivator;

/// <summary>
/// What Program.Main's call means on net48: visual styles on and the default text rendering.
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}

using System.Reflection;
using Microsoft.Win32;
using XlamLicenseActivator;
using XlamLicenseClient;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts on a fresh profile: no trial state in the registry, no licence, no log.
/// The run's HOME is a fresh folder (test.sh), so nothing real is touched.
/// </summary>
public abstract class ProfileTest
{
    protected const string RegPath = @"Software\Microsoft\Windows\CurrentVersion\AppConfigData";
    protected static readonly string LibraryDir = Path.GetDirectoryName(typeof(LicenseValidator).Assembly.Location);
    protected static readonly string LicensePath = Path.Combine(Shared.RoamingPath, Shared.LicenseFileName);
    protected static readonly string PublicKeyPath = Path.Combine(LibraryDir, "public.key");

    protected ProfileTest()
    {
        Registry.CurrentUser.DeleteSubKeyTree(RegPath, false);
        if (Directory.Exists(Shared.RoamingPath))
            Directory.Delete(Shared.RoamingPath, true);
        File.Delete(PublicKeyPath);
    }

    protected static void SetTrialValue(string name, string value)
    {
        using (var key = Registry.CurrentUser.CreateSubKey(RegPath))
            key.SetValue(name, value);
    }

    /// <summary>InstallDate as LicenseValidator writes it.</summary>
    protected static void SetInstallDate(DateTime when) =>
        SetTrialValue("InstallDate", when.ToString("yyyy-MM-dd HH:mm:ss"));

    protected static string TrialValue(string name) =>
        Registry.CurrentUser.OpenSubKey(RegPath)?.GetValue(name)?.ToString();

    /// <summary>An unsigned licence, or one whose signature is not a signature of anything.</summary>
    protected static string LicenseXml(string signature = null) =>
        "<License><Type>Standard</Type><Expiration>2099-01-01T00:00:00</Expiration>" +
        "<Customer><Name>Иван Петров</Name><Email>ivan@example.com</Email></Customer>" +
        $"<LicenseAttributes><Attribute name=\"hwid\">{Shared.GetHwid()}</Attribute></LicenseAttributes>" +
        (signature == null ? "" : $"<Signature>{signature}</Signature>") + "</License>";

    protected static void WriteLicense(string xml)
    {
        Directory.CreateDirectory(Shared.RoamingPath);
        File.WriteAllText(LicensePath, xml);
    }

    /// <summary>
    /// Shows Form1 on an STA thread, as Program.Main does, and runs body on it. A modal window
    /// that opens meanwhile (message box, file dialog) is handed to onModal, which must close it.
    /// The program runs in currentDir when one is given, as when started from that folder.
    /// </summary>
    protected static void WithForm(Action<Form1> body, Action<Form> onModal = null, string currentDir = null)
    {
        Exception failure = null;
        var startDir = Environment.CurrentDirectory;
        Environment.CurrentDirectory = currentDir ?? startDir;
        var thread = new Thread(() =>
        {
            try
            {
                using (var form = new Form1())
                using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
                {
                    timer.Tick += (s, e) =>
                    {
                        var modal = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form);
                        if (modal == null) return;
                        onModal?.Invoke(modal);
                        if (!modal.IsDisposed) modal.Close();
                    };
                    timer.Start();
                    form.Show();
                    Application.DoEvents();
                    body(form);
                }
            }
            catch (Exception ex) { failure = ex; }
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        Environment.CurrentDirectory = startDir;
        if (failure != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
    }

    protected static string NewFolder() =>
        Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

    /// <summary>The text of Mono's message box.</summary>
    protected static string MessageText(Form box) =>
        (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);

    protected static T Control<T>(Form1 form, string name) =>
        (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

    protected static string Status(Form1 form) => Control<Label>(form, "lblStatus").Text;

    protected static void Click(Form1 form, string button) => Control<Button>(form, button).PerformClick();
}

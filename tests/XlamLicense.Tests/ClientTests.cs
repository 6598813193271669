using System.Diagnostics;
using XlamLicenseClient;

/// <summary>The COM surface that the spreadsheet add-in calls, through IServer.</summary>
public class ClientTests : ProfileTest
{
    private readonly IServer _server = new LicenseValidator();

    [Fact]
    public void ValidateStartsTheTrialOnAFreshProfile()
    {
        Assert.True(_server.Validate());
        Assert.NotNull(TrialValue("InstallDate"));
        Assert.Contains("Работает триал", File.ReadAllText(Path.Combine(Shared.RoamingPath, "LicenseDebug.log")));
    }

    [Fact]
    public void TestReturnsTheRegistrationCodeTheActivatorShows()
    {
        Assert.NotEqual("", _server.Test());
        Assert.Equal(Shared.GetHwid(), _server.Test());
    }

    [Fact]
    public void LicenseTypeFollowsTheSevenDayTrialThenTheLicenceFile()
    {
        Assert.Equal("None", _server.GetLicenseType());
        SetInstallDate(DateTime.Now.AddDays(-7).AddMinutes(1));
        Assert.Equal("Trial", _server.GetLicenseType());
        SetInstallDate(DateTime.Now.AddDays(-7).AddMinutes(-1));
        Assert.Equal("None", _server.GetLicenseType());
        WriteLicense(LicenseXml());
        Assert.Equal("Standard", _server.GetLicenseType());
    }

    [Fact]
    public void CustomerComesFromTheLicenceFileElseEmpty()
    {
        Assert.Equal("", _server.GetCustomerName());
        WriteLicense("not a licence");
        Assert.Equal("", _server.GetCustomerEmail());
        WriteLicense(LicenseXml());
        Assert.Equal("Иван Петров", _server.GetCustomerName());
        Assert.Equal("ivan@example.com", _server.GetCustomerEmail());
    }

    [Fact]
    public void LaunchActivatorStartsTheProgramBesideTheLibraryOrReturnsQuietly()
    {
        var exe = Path.Combine(LibraryDir, "XlamLicenseActivator.exe");
        File.Move(exe, exe + ".away");
        try
        {
            _server.LaunchActivator();
            Thread.Sleep(1000);
            Assert.Empty(ActivatorProcesses(exe));
        }
        finally { File.Move(exe + ".away", exe); }

        _server.LaunchActivator();
        var started = new List<Process>();
        for (int i = 0; i < 50 && started.Count == 0; i++)
        {
            Thread.Sleep(200);
            started = ActivatorProcesses(exe);
        }
        started.ForEach(process => process.Kill());
        Assert.NotEmpty(started);
    }

    private static List<Process> ActivatorProcesses(string exe) =>
        Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(n => n.All(char.IsDigit))
            .Where(n => { try { return File.ReadAllText($"/proc/{n}/cmdline").Contains(exe); } catch { return false; } })
            .Select(n => Process.GetProcessById(int.Parse(n))).ToList();
}

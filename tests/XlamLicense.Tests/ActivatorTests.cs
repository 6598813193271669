using Microsoft.Win32;

/// <summary>The activator's jobs, through Form1 as Program.Main starts it.</summary>
public class ActivatorTests : ProfileTest
{
    [Fact]
    public void ShowsThisMachinesRegistrationCodeAndCopiesIt()
    {
        var hwid = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\IDConfigDB\Hardware Profiles\0001", "HwProfileGuid", "")?.ToString();
        Assert.Matches(@"^\{[0-9a-f-]{36}\}$", hwid);
        WithForm(form =>
        {
            Assert.Equal(hwid, Control<TextBox>(form, "txtRegistrationKey").Text);
            Click(form, "btnCopyReg");
            Assert.Equal(hwid, Clipboard.GetText());
        });
    }

    [Theory]
    [InlineData("fresh", "Временная версия. Осталось дней: 7")]
    [InlineData("expired", "Файл лицензии не найден. Пробный период истек.")]
    [InlineData("tampered", "Блокировка (Обнаружен перевод системного времени)!")]
    [InlineData("unverified licence", "Требуется повторная активация (лицензия истекла или недействительна).")]
    public void StatusShowsWhatTheValidatorComputes(string profile, string status)
    {
        if (profile == "expired") SetInstallDate(DateTime.Now.AddDays(-8));
        if (profile == "tampered") SetTrialValue("TamperDetected", "True");
        if (profile == "unverified licence") WriteLicense(LicenseXml());
        WithForm(form => Assert.Equal(status, Status(form)));
    }

    [Fact]
    public void UploadCopiesTheChosenFileAndShowsTheStatusAgain()
    {
        var chosen = Path.Combine(Path.GetTempPath(), "chosen.lic");
        File.WriteAllText(chosen, LicenseXml());
        WithForm(form =>
        {
            Click(form, "btnUpload");
            Assert.Equal(LicenseXml(), File.ReadAllText(LicensePath));
            Assert.StartsWith("Требуется повторная активация", Status(form));
        }, dialog =>
        {
            dialog.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = chosen;
            dialog.Controls.OfType<Button>().Single(b => b.Text == "Open").PerformClick();
        });
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void RegisterRunsRegsvr32OnTheComHostInTheProgramsFolder(bool present)
    {
        var dir = NewFolder();
        var dll = Path.Combine(dir, "XlamLicenseClient.comhost.dll");
        if (present) File.WriteAllText(dll, "");
        string error = null;
        WithForm(form => Click(form, "btnRegisterDll"), box => error = MessageText(box), dir);
        if (present)
            Assert.Null(error);
        else
            Assert.Contains($"Библиотека: {dll}. Exit Code: 3", error);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void StartInstallsTheAddinFromItsFolderUnlessInstalled(bool installed)
    {
        var addins = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "AddIns");
        var installedAddin = Path.Combine(addins, "Statistics_QCA.xlam");
        if (Directory.Exists(addins)) Directory.Delete(addins, true);
        if (installed)
        {
            Directory.CreateDirectory(addins);
            File.WriteAllText(installedAddin, "installed before");
        }
        var dir = NewFolder();
        File.WriteAllText(Path.Combine(dir, "Statistics_QCA.xlam"), "shipped");
        WithForm(form => { }, currentDir: dir);
        Assert.Equal(installed ? "installed before" : "shipped", File.ReadAllText(installedAddin));
    }
}

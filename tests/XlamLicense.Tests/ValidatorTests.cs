using System.Security.Cryptography;
using System.Text;
using XlamLicenseClient;

/// <summary>The rules that LicenseValidator.Validate rests on.</summary>
public class ValidatorTests : ProfileTest
{
    [Fact]
    public void TrialLastsSevenDaysFromInstallDate()
    {
        SetInstallDate(DateTime.Now.AddDays(-7).AddMinutes(1));
        Assert.True(new LicenseValidator().Validate());
        SetInstallDate(DateTime.Now.AddDays(-7).AddMinutes(-1));
        Assert.False(new LicenseValidator().Validate());
    }

    [Fact]
    public void ClockSetBackMoreThanFiveMinutesLocksTheTrial()
    {
        SetTrialValue("LastUpdate", Stamp(DateTime.Now.AddMinutes(4)));
        Assert.True(new LicenseValidator().Validate());
        Assert.Null(TrialValue("TamperDetected"));

        SetTrialValue("LastUpdate", Stamp(DateTime.Now.AddMinutes(6)));
        Assert.False(new LicenseValidator().Validate());
        Assert.Equal("True", TrialValue("TamperDetected"));

        SetTrialValue("LastUpdate", Stamp(DateTime.Now));
        Assert.False(new LicenseValidator().Validate());
    }

    [Fact]
    public void LicenceFileWithoutPublicKeyOrWithBadSignatureIsRefused()
    {
        WriteLicense(LicenseXml(Convert.ToBase64String(new byte[256])));
        Assert.False(new LicenseValidator().Validate());

        using (var rsa = new RSACryptoServiceProvider(2048))
            File.WriteAllText(PublicKeyPath, rsa.ToXmlString(false));
        Assert.False(new LicenseValidator().Validate());
        Assert.Contains("Ошибка подписи файла лицензии", File.ReadAllText(Path.Combine(Shared.RoamingPath, "LicenseDebug.log")));
    }

    private static string Stamp(DateTime time) => Convert.ToBase64String(Encoding.UTF8.GetBytes(time.ToString("o")));
}

using Standard.Licensing;
using Standard.Licensing.Validation;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace XlamLicenseClient
{
    [ComVisible(true)]

    [Guid("F0D6F1E7-8A65-4FF0-BEB5-41C692D2548D")]
    public class LicenseValidator : IServer
    {
        /// <summary>
        /// Per-user key holding all trial and lock state: InstallDate, LastUpdate, TamperDetected
        /// and LastResetToken.
        /// </summary>
        private const string RegPath = @"Software\Microsoft\Windows\CurrentVersion\AppConfigData";

        // === ЛОГИРОВАНИЕ ===
        private void WriteLog(string message)
        {
            // Logging failures are swallowed so that writing the log can never change a validation
            // result.
            try
            {
                // Пишем ровно в тот же файл, что и Activator!
                Directory.CreateDirectory(Shared.RoamingPath);
                File.AppendAllText(Path.Combine(Shared.RoamingPath, "LicenseDebug.log"),
                    DateTime.Now.ToString("HH:mm:ss") + " | " + message + Environment.NewLine);
            }
            catch { }
        }

        // ----------------------------------------------------
        // ВАЛИДАЦИЯ ПРИ ЗАПУСКЕ (Вызывается из Visual Basic)
        // ----------------------------------------------------
        public bool Validate()
        {
            try
            {
                WriteLog("=== ЗАПУСК ВАЛИДАЦИИ ===");

                string currentHwid = Shared.GetHwid();
                // The public key is read from this assembly's folder, while the licence file is
                // read from the roaming folder.
                string currentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "";

                string licFilePath = Path.Combine(Shared.RoamingPath, Shared.LicenseFileName);
                string publicKeyPath = Path.Combine(currentPath, "public.key");

                // --- ПРОВЕРКА БЕСПЛАТНОГО ПЕРИОДА В КОДЕ (БЕЗ ОТДЕЛЬНОГО EXE) ---
                if (!File.Exists(licFilePath))
                {
                    WriteLog("Файл лицензии не найден. Проверка встроенного 7-дневного триала...");

                    // 1. Читаем реестр на предмет блокировки времени
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegPath))
                    {
                        // A lock recorded earlier ends the trial. Only a signed licence carrying a
                        // new reset token clears it.
                        if (key != null && key.GetValue("TamperDetected")?.ToString() == "True")
                        {
                            WriteLog("ДОСТУП ЗАПРЕЩЕН: Стоит блокировка за перевод времени. Триал аннулирован!");
                            return false;
                        }
                    }

                    // 2. Проверяем дату установки и дату времени (антижульничество)
                    CheckAndInitInstallDate();
                    // On first run InstallDate has just been written. IsTimeTampered stamps
                    // LastUpdate with the current time whenever it returns false, so every check
                    // moves the reference point forward.
                    if (IsTimeTampered())
                    {
                        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegPath))
                            key.SetValue("TamperDetected", "True");

                        WriteLog("Обнаружен перевод времени на бесплатном триале! Выставлена блокировка.");
                        return false;
                    }

                    // 3. Проверяем срок
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegPath))
                    {
                        string installDateStr = key?.GetValue("InstallDate")?.ToString();
                        // If InstallDate is missing or fails to parse, the method falls through to
                        // the expired branch. Example: installed on day D at 10:00, access lasts
                        // until D+7 at 10:00 inclusive.
                        if (DateTime.TryParse(installDateStr, out DateTime installDate))
                        {
                            if (DateTime.Now <= installDate.AddDays(7))
                            {
                                // Days truncates, so 6.9 remaining days is logged as 6.
                                WriteLog($"Работает триал. Осталось дней: {(installDate.AddDays(7) - DateTime.Now).Days}");
                                return true; // Триал жив!
                            }
                        }
                    }

                    WriteLog("Бесплатный период 7 дней истек. Требуется покупка.");
                    return false; // 7 дней закончились
                }
                // --------------------------------------------------------------------

                if (!File.Exists(publicKeyPath))
                    return false;

                string licenseText = File.ReadAllText(licFilePath, Encoding.UTF8);
                string publicKeyXml = File.ReadAllText(publicKeyPath, Encoding.UTF8);

                Standard.Licensing.License license = Standard.Licensing.License.Load(licenseText);

                // An empty result means the signature check passed. It runs before any attribute
                // is read from the licence.
                if (license.Validate().Signature(publicKeyXml).AssertValidLicense().Any())
                {
                    WriteLog("Ошибка подписи файла лицензии (файл подделан)!");
                    return false;
                }

                string isResetLic = license.AdditionalAttributes.Get("ResetTimeLock");
                string resetToken = license.AdditionalAttributes.Get("ResetToken");

                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegPath))
                {
                    if (key != null && key.GetValue("TamperDetected")?.ToString() == "True")
                    {
                        string? lastResetToken = key.GetValue("LastResetToken", "")?.ToString();
                        // When locked, the method continues only if ResetTimeLock is "True" and
                        // the ResetToken is non-empty and differs from the last one consumed.
                        if (!(isResetLic == "True" && lastResetToken != resetToken && !string.IsNullOrEmpty(resetToken)))
                        {
                            WriteLog("ДОСТУП ЗАПРЕЩЕН: Ранее зафиксирована попытка обмана!");
                            return false;
                        }
                    }
                }

                if (isResetLic == "True" && !string.IsNullOrEmpty(resetToken))
                {
                    using (RegistryKey? key = Registry.CurrentUser.CreateSubKey(RegPath))
                    {
                        // Storing the token makes each reset apply once, so reloading the same
                        // licence file does not clear a later lock.
                        if (key != null && (string?)key.GetValue("LastResetToken", "") != resetToken)
                        {
                            WriteLog("НОВЫЙ ТОКЕН СБРОСА! Снимаем блокировки...");
                            // Removes InstallDate and LastUpdate as well, so the calls below start
                            // the date history afresh from the current time.
                            ResetTimeCache();
                            key.SetValue("LastResetToken", resetToken);
                            key.SetValue("TamperDetected", "False");
                        }
                    }
                }

                CheckAndInitInstallDate();

                // Lifetime licences skip the clock-rollback check, so this path never sets the
                // lock for them.
                if (license.AdditionalAttributes.Get("Lifetime") != "True")
                {
                    CheckAndInitInstallDate();
                    if (IsTimeTampered())
                    {
                        using (RegistryKey? key = Registry.CurrentUser.CreateSubKey(RegPath))
                        {
                            key?.SetValue("TamperDetected", "True");
                        }
                        WriteLog("КРИТИЧЕСКАЯ ОШИБКА: Перевод времени!");
                        return false;
                    }
                }

                if (license.AdditionalAttributes.Get("hwid") != currentHwid)
                    return false;

                // Expiry is measured against the local clock, after the rollback check has had its
                // chance to reject.
                if (license.Validate().ExpirationDate(DateTime.Now).AssertValidLicense().Any())
                {
                    WriteLog("Лицензия просрочена.");
                    return false;
                }

                WriteLog("Валидация успешна! Доступ разрешен.");
                return true;
            }
            catch (Exception ex)
            {
                // Any exception denies access.
                WriteLog("Системная ошибка: " + ex.Message);
                return false;
            }
        }

        private void CheckAndInitInstallDate()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegPath))
            {
                // Written only when absent, so repeated calls keep the first date. Only
                // ResetTimeCache lets it be rewritten.
                if (key.GetValue("InstallDate") == null)
                    key.SetValue("InstallDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
        }
        /// <summary>
        /// Flags the clock if it is more than five minutes behind the last stamp. Example: last
        /// stamp 12:00, so 11:56 passes and 11:54 is flagged. A stamp that is not valid Base64 also
        /// counts as tampering. A stamp that decodes but does not parse is ignored and overwritten.
        /// </summary>
        private bool IsTimeTampered()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegPath))
            {
                string lastUpdater = (string)key.GetValue("LastUpdate", "");
                DateTime now = DateTime.Now;
                if (!string.IsNullOrEmpty(lastUpdater))
                {
                    try
                    {
                        if (DateTime.TryParse(Encoding.UTF8.GetString(Convert.FromBase64String(lastUpdater)), out DateTime lastDate)
                            && now < lastDate.AddMinutes(-5))
                            return true;
                    }
                    catch { return true; }
                }
                // Round-trip "o" format, Base64-encoded. When tampering is detected this step is
                // skipped, so the old stamp stays in place.
                string encodedNow = Convert.ToBase64String(Encoding.UTF8.GetBytes(now.ToString("o")));
                key.SetValue("LastUpdate", encodedNow);
                return false;
            }
        }

        /// <summary>
        /// Missing values are ignored and errors are swallowed, so a reset never throws.
        /// </summary>
        private void ResetTimeCache()
        {
            try
            {
                using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(RegPath, true))
                {
                    if (key != null)
                    {
                        key.DeleteValue("LastUpdate", false);
                        key.DeleteValue("InstallDate", false);
                        key.DeleteValue("TamperDetected", false);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Reads the same registry value as Shared.GetHwid.
        /// </summary>
        public string Test()
        {
            string? value = Registry.GetValue(
                        @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\IDConfigDB\Hardware Profiles\0001",
                        "HwProfileGuid",
                        ""
                        ).ToString();
            return value ?? "";
        }

        public void LaunchActivator()
        {
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "";
            string exePath = Path.Combine(path, "XlamLicenseActivator.exe");
            try
            {
                // Fire-and-forget: this does not wait for the process, and a failure to start is
                // ignored.
                Process.Start(new ProcessStartInfo(exePath) { CreateNoWindow = true });
            }
            catch { }
        }

        // ----------------------------------------------------
        // НОВЫЕ МЕТОДЫ ДЛЯ ПЛАШКИ В НАСТРОЙКАХ (API)
        // ----------------------------------------------------
        public string GetLicenseType()
        {
            try
            {
                string licFilePath = Path.Combine(Shared.RoamingPath, Shared.LicenseFileName);
                // With no licence file, "Trial" is derived from InstallDate alone using the same
                // seven-day window as Validate.
                if (!File.Exists(licFilePath))
                {
                    using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(RegPath))
                    {
                        string installDateStr = key?.GetValue("InstallDate")?.ToString() ?? "";
                        if (DateTime.TryParse(installDateStr, out DateTime installDate))
                        {
                            if (DateTime.Now <= installDate.AddDays(7))
                                return "Trial"; // Возвращаем красивую строку для интерфейса
                        }
                    }
                    return "None";
                }
                // Returns the enum name of the licence type. Any read or parse failure yields
                // "None".
                return Standard.Licensing.License.Load(File.ReadAllText(licFilePath, Encoding.UTF8)).Type.ToString();
            }
            catch { return "None"; }
        }

        public string GetCustomerName() => GetProp(l => l.Customer.Name, "");
        public string GetCustomerEmail() => GetProp(l => l.Customer.Email, "");

        /// <summary>
        /// A missing file, a load failure or a null selector result all yield defaultVal.
        /// </summary>
        private string GetProp(Func<Standard.Licensing.License, string> selector, string defaultVal)
        {
            try
            {
                string licFilePath = Path.Combine(Shared.RoamingPath, Shared.LicenseFileName);
                if (!File.Exists(licFilePath)) return defaultVal;
                string licenseText = File.ReadAllText(licFilePath, Encoding.UTF8);
                var license = Standard.Licensing.License.Load(licenseText);
                return selector(license) ?? defaultVal;
            }
            catch { return defaultVal; }
        }
    }
}

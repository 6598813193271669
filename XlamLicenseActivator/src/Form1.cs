/*
 * Runs the activation window for an Excel add-in. On load it shows this machine's hardware
 * identifier as the registration code, reports the license or trial status, and copies the add-in
 * workbook into the user's roaming AddIns folder if it is not already there. The status comes from
 * two facts: whether the license file exists in the shared roaming folder, and what the external
 * validator returns. Registry values under the current user supply the trial start date and a
 * tamper flag. Uploading a license overwrites that file and reruns the status check, and a
 * separate button registers a COM library through an elevated regsvr32.
 */
using System.Diagnostics;
using System.Text;

namespace XlamLicenseActivator
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Both file names are resolved against the process's current working directory, not the
        /// executable's folder, so both lookups depend on where the program was started.
        /// </summary>
        static string _addinFileName = "Statistics_QCA.xlam";
        static string _registerDllFileName = "XlamLicenseClient.comhost.dll";

        public Form1()
        {
            InitializeComponent();
        }

        private void btnCopyReg_Click(object sender, EventArgs e)
        {
            // The text box is disabled, so this button is the intended way to take the identifier
            // out of the form.
            Clipboard.SetText(txtRegistrationKey.Text);
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            txtRegistrationKey.Text = XlamLicenseClient.Shared.GetHwid();

            ValidateLicense();

            // Проверка наличия надстройки в папке надстроек
            CheckAndInstallAddin();
        }

        /// <summary>
        /// Проверяет наличие надстройки в папке надстроек и, если её там нет, копирует её туда из
        /// текущей папки
        /// </summary>
        private void CheckAndInstallAddin()
        {
            // Путь к надстройке в папке установки надстроек
            string addinPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) +
                              @"\Microsoft\AddIns\" + _addinFileName;

            // Текущая директория
            string currentDir = Directory.GetCurrentDirectory();

            // An add-in that is already installed is never overwritten, and nothing happens when
            // the source file is absent from the working directory.
            bool installExists = File.Exists(addinPath);
            string sourcePath = Path.Combine(currentDir, _addinFileName);

            if (!installExists && File.Exists(sourcePath))
            {
                // Cutting the file name off the end leaves the folder path with its trailing
                // separator; CreateDirectory does nothing if the folder already exists.
                Directory.CreateDirectory(addinPath.Substring(0, addinPath.Length - _addinFileName.Length));
                File.Copy(sourcePath, addinPath);
            }
        }


        /// <summary>
        /// Проверяет статус лицензии и обновляет интерфейс
        /// </summary>
        private void ValidateLicense()
        {
            var licenseFilePath = XlamLicenseClient.Shared.RoamingPath + @"\" + XlamLicenseClient.Shared.LicenseFileName;

            bool licenseFileExists = File.Exists(licenseFilePath);

            string regKey = @"Software\Microsoft\Windows\CurrentVersion\AppConfigData";

            var validator = new XlamLicenseClient.LicenseValidator();
            // The validator runs whether or not the file exists. With a file present, its result
            // chooses between activated and re-activation; with no file, it chooses between trial
            // and expired or blocked.
            var isValidLicense = validator.Validate();
            
            if (licenseFileExists) {
                if (isValidLicense)
                {
                    try
                    {
                        var license = Standard.Licensing.License.Load(File.ReadAllText(licenseFilePath, Encoding.UTF8));
                        // Days counts only whole days, so an expiration 10.9 days away shows 10.
                        int daysLeft = (license.Expiration - DateTime.Now).Days;
                        
                        // A license with 3651 days left is labelled perpetual, while one with 3650
                        // days left still shows the count.
                        if (daysLeft > 3650) // ~10 лет
                        {
                            lblStatus.Text = "Лицензия активирована (Бессрочная).";
                        }
                        else
                        {
                            lblStatus.Text = $"Лицензия активирована. Осталось дней: {daysLeft}";
                        }
                        lblStatus.ForeColor = Color.Green;
                    }
                    catch
                    {
                        // Reached when the file cannot be read or parsed even though the validator
                        // accepted it, so the label shows plain activated text with no day count.
                        lblStatus.Text = "Лицензия активирована.";
                        lblStatus.ForeColor = Color.Green;
                    }
                }
                else
                {
                    lblStatus.Text = "Требуется повторная активация (лицензия истекла или недействительна).";
                    lblStatus.ForeColor = Color.Red;
                    return;
                }
            } else if (isValidLicense)
            {
                // Trial currently active
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regKey))
                {
                    var installDateStr = key?.GetValue("InstallDate")?.ToString();
                    DateTime installDate;
                    // The trial lasts seven days from InstallDate: a date five days ago gives 2
                    // days left. A missing or unparseable date falls back to the generic trial
                    // text.
                    if (DateTime.TryParse(installDateStr, out installDate))
                    {
                        var daysPassed = (DateTime.Now - installDate).Days;
                        var daysLeft = 7 - daysPassed;
                        lblStatus.Text = $"Временная версия. Осталось дней: {daysLeft}";
                        lblStatus.ForeColor = Color.DarkOrange;
                    }
                    else
                    {
                        lblStatus.Text = "Временная версия (Триал активен).";
                        lblStatus.ForeColor = Color.DarkOrange;
                    }
                }
            }
            else
            {
                using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(regKey))
                {
                    var tamper = key?.GetValue("TamperDetected");
                    // Only the exact string "True" triggers the block; any other value, or no key
                    // at all, falls through to the expired message.
                    if (tamper != null && tamper.ToString() == "True")
                    {
                        lblStatus.Text = "Блокировка (Обнаружен перевод системного времени)!";
                        lblStatus.ForeColor = Color.Red;
                        return;
                    }
                }
                lblStatus.Text = "Файл лицензии не найден. Пробный период истек.";
                lblStatus.ForeColor = Color.Black;
            }
        }

        /// <summary>
        /// Регистрирует COM-библиотеку с помощью regsvr32.exe
        /// </summary>
        /// <param name="pathToDll">Путь к DLL файлу для регистрации</param>
        /// <returns>true если регистрация прошла успешно, иначе false</returns>
        private bool RegisterComDll(string pathToDll)
        {
            try
            {
                // UseShellExecute must be true for the "runas" verb to request elevation. If the
                // user declines the elevation prompt, Process.Start throws, and the catch below
                // reports it and returns false.
                var startInfo = new ProcessStartInfo
                {
                    FileName = "regsvr32.exe",
                    Arguments = $"\"{pathToDll}\"",
                    // Запуск как администратор
                    UseShellExecute = true,
                    Verb = "runas",
                    CreateNoWindow = true
                };

                using (var process = Process.Start(startInfo))
                {
                    // Blocks the UI thread until regsvr32 exits, so the form stays unresponsive
                    // while it runs.
                    process.WaitForExit();

                    // Exit code 0 обозначает успех
                    if (process.ExitCode == 0)
                    {
                        return true;
                    }
                    else
                    {
                        MessageBox.Show($"Не удалось зарегистрировать библиотеку активатора. Убедитесь, что программа запущена с правами администратора. Библиотека: {pathToDll}. Exit Code: {process.ExitCode}", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred during registration: " + ex.Message);
                return false;
            }
        }

        private void btnUpload_Click(object sender, EventArgs e)
        {
            using OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "License files (*.lic)|*.lic|All files (*.*)|*.*";
            openFileDialog.Title = "Выберите файл лицензии для загрузки.";

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                if (!Directory.Exists(XlamLicenseClient.Shared.RoamingPath))
                    Directory.CreateDirectory(XlamLicenseClient.Shared.RoamingPath);

                string finalLicensePath = XlamLicenseClient.Shared.RoamingPath + @"\" + XlamLicenseClient.Shared.LicenseFileName;

                try
                {
                    // Any existing license file is replaced. If the copy fails, the status is
                    // still re-evaluated below against whatever file is already there.
                    File.Copy(openFileDialog.FileName, finalLicensePath, true);
                }
                catch
                {
                    MessageBox.Show("Для загрузки файла лицензии необходимо запустить программу с правами администратора.");
                }

                ValidateLicense();
            }
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string url = "https://t.me/";

            if (!string.IsNullOrEmpty(url))
            {
                // Shell execution hands the link to the system's default handler.
                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
            }
        }

        private void btnRegisterDll_Click(object sender, EventArgs e)
        {
            string dir = Directory.GetCurrentDirectory();

            // The result is not used here, because RegisterComDll already shows a message box for
            // each failure.
            RegisterComDll(Path.Combine(dir, _registerDllFileName));
        }
    }
}

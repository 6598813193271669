using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;

namespace XlamLicenseClient
{
    public class Shared
    {
        /// <summary>
        /// Shared with the activator, so both sides must use the same name.
        /// </summary>
        public static string LicenseFileName = "License.lic";

        /// <summary>
        /// The licence's hwid attribute must equal this value exactly, as a string comparison.
        /// </summary>
        public static string GetHwid()
        {
            string? value = Registry.GetValue(
                        @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\IDConfigDB\Hardware Profiles\0001",
                        "HwProfileGuid",
                        ""
                        ).ToString();
            return value ?? "";
        }

        /// <summary>
        /// Recomputed on every access. Licence file and debug log both live in this folder.
        /// </summary>
        public static string RoamingPath
        {
            get
            {
                string baseRoaming = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                return Path.Combine(baseRoaming, "XlamLicenseActivator");
            }
        }

        public static bool RegisterComDll()
        {
            string dllFileName = @"XlamLicenseClient.comhost.dll";
            string currentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "";
            string pathToDll = Path.Combine(currentPath, dllFileName);

            return RegisterComDll(pathToDll);
        }

        /// <summary>
        /// Looks for the install folder in the machine-wide registry value below, falling back to
        /// this assembly's folder.
        /// </summary>
        public static bool RegisterComDll(string pathToDll)
        {
            string dllFileName = @"XlamLicenseClient.comhost.dll";
            pathToDll = null;

            // Ищем путь из тех же ключей, что и ваш основной Statistics_QCA
            try
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Statistics_QCA"))
                {
                    if (key != null)
                    {
                        object? val = key.GetValue("Date_Statistics_QCA");
                        string valStr = val as string;
                        if (!string.IsNullOrEmpty(valStr))
                        {
                            // Обрезаем дату/время (формат: path,date-time,TM)
                            int commaIndex = valStr.IndexOf(',');
                            // Requires a non-empty path before the first comma. Example:
                            // "C:\App,date,TM" gives "C:\App\XlamLicenseClient.comhost.dll".
                            if (commaIndex > 0)
                            {
                                string dirPath = valStr.Substring(0, commaIndex);
                                // Adds a trailing separator so the file name is not glued onto the
                                // folder name.
                                if (!dirPath.EndsWith("\\")) dirPath += "\\";
                                pathToDll = dirPath + dllFileName;
                            }
                        }
                    }
                }
            }
            catch { }

            // Если ничего не нашли в реестре - ищем в текущей папке
            if (string.IsNullOrEmpty(pathToDll))
            {
                string currentPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "";
                pathToDll = Path.Combine(currentPath, dllFileName);
            }

            return RegisterComDll(pathToDll);
        }
    }
}

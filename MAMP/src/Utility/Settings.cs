using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace MAMP.Utility
{
    /// <summary>
    /// Install folder paths, the program's own app settings and its registry keys.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The folder the running program sits in, ending with a separator.
        /// </summary>
        public static string GetBaseMampPath()
        {
            string basepath = AppDomain.CurrentDomain.BaseDirectory;
            if (!basepath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basepath += Path.DirectorySeparatorChar;
            }
            return basepath;
        }

        public static string GetGeneralMAMPLogsFolder()
        {
            return GetBaseMampPath() + Constants.mainlogsPath;
        }

        public static string GetPathToPythonFolder()
        {
            return GetBaseMampPath() + @"bin\python\";
        }

        public static string GetPathToPythonLibFolder()
        {
            return GetPathToPythonFolder() + @"lib\";
        }

        /// <summary>
        /// The database folder the Pro edition keeps for all users.
        /// </summary>
        public static string GetAllUsersDBFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + Constants.appNamePRO + @"\db\mysql\";
        }

        public static string GetCurrentLanguageCodeGetDefault()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// The current language when the install folder has its help, else English.
        /// </summary>
        public static string GetCurrentLanguageCodeOnlyAvailable()
        {
            string language = GetCurrentLanguageCodeGetDefault();
            if (FileManager.DirectoryExists(GetBaseMampPath() + language))
            {
                return language;
            }
            return "en";
        }

        public static string StartPageUpdateUrl(string url)
        {
            string language = GetCurrentLanguageCodeGetDefault();
            if (language == "en")
            {
                return url;
            }
            return url + (url.Contains("?") ? "&" : "?") + "language=" + language;
        }

        /// <summary>
        /// The configuration file of the program that holds this class, e.g. MAMP.exe.config.
        /// </summary>
        private static Configuration OpenAppConfiguration()
        {
            return ConfigurationManager.OpenExeConfiguration(typeof(Settings).Assembly.Location);
        }

        public static string ReadAppSetting(string key)
        {
            KeyValueConfigurationElement setting = OpenAppConfiguration().AppSettings.Settings[key];
            return setting == null ? null : setting.Value;
        }

        public static void SaveAppSetting(string key, string value)
        {
            Configuration config = OpenAppConfiguration();
            if (config.AppSettings.Settings[key] == null)
            {
                config.AppSettings.Settings.Add(key, value);
            }
            else
            {
                config.AppSettings.Settings[key].Value = value;
            }
            config.Save(ConfigurationSaveMode.Modified);
        }

        public static string GetRegistryPathForMamp()
        {
            return @"Software\" + Constants.appName;
        }

        public static void SetRegistryKey(string path, string valueName, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
            {
                key.SetValue(valueName, value);
            }
        }

        /// <summary>
        /// True when the Pro edition has its registry key on this computer.
        /// </summary>
        public static bool IsProVersion()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\" + Constants.appNamePRO))
            {
                return key != null;
            }
        }
    }
}

/*
 * Copies of the Preferences window's two save methods are called directly, and the results are
 * read back. One test writes ports, PHP version, cache and document root through a Parser, then
 * checks them with a fresh Parser and phpMyAdmin's config. The other flips each start option,
 * saves the app settings, reads them back and restores the old values.
 */
using System;
using System.IO;
using MAMP.Model;
using MAMP.Utility;
using Tests;
using Xunit;

namespace MAMP.Tests
{
    /// <summary>
    /// The Preferences window's save path without the window: the Parser writes of
    /// DoParsingAndSaving and the app setting writes of SaveAllChanges.
    /// </summary>
    public class PreferencesSaveTests
    {
        private static Parser NewParser(string mampPath)
        {
            return new Parser(mampPath + Constants.apacheconfpath, mampPath + Constants.mysqlconfpath);
        }

        /// <summary>
        /// The calls Preferences.DoParsingAndSaving makes, in its order.
        /// </summary>
        private static void DoParsingAndSaving(PHPEngine phpEngine, MAMPSettings data)
        {
            string mampPath = Settings.GetBaseMampPath();
            // Every version-dependent path uses GetVersionName(PHPVersionID, PHPCacheID). With id
            // 0 and the apc cache that is php5.4.45, so the third argument is
            // conf\php5.4.45\php.ini and the PHP writes below go to that file.
            Parser parse = new Parser(mampPath + "conf\\apache\\httpd.conf", mampPath + "conf\\mysql\\my.ini", mampPath + "conf\\" + phpEngine.GetVersionName(data.PHPVersionID, data.PHPCacheID) + "\\php.ini");

            parse.writeDocumentRootToConf(data.DocumentRoot);
            parse.writeApachePortToConf(data.apacheport);
            parse.writeMySQLPortToConf(data.mysqlport);
            parse.writePHPVersion(phpEngine.GetVersionName(data.PHPVersionID, data.PHPCacheID));
            parse.writePHPIniDir(phpEngine.GetVersionName(data.PHPVersionID, data.PHPCacheID));
            parse.writeAdditionalLibrariesToPHP(phpEngine.GetVersionName(data.PHPVersionID, data.PHPCacheID));

            // The Nginx configuration gets its own port and the same document root as Apache, plus
            // its pid, log and alias paths.
            parse.writeNginxPortToConf(data.nginxport);
            parse.writeNginxPIDPath();
            parse.writeNginxDocumentRoot(data.DocumentRoot);
            parse.writeNginxAccessLog();
            parse.writeNginxErrorLog();
            parse.writeNginxAliasDocRoots();

            // The cache name chosen by the ids goes into the php.ini given to the constructor.
            parse.writeCacheToPHPIni(phpEngine.GetCacheName(data.PHPVersionID, data.PHPCacheID));
            parse.WritePHPErrorLogToConf(FileManager.ClearExcessBackSlashes(mampPath + Constants.mainlogsPath + "phperror.log"));

            string phpVersionName = phpEngine.GetVersionName(data.PHPVersionID, data.PHPCacheID);
            parse.WritePHPExtensionDirToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin\\php\\" + phpVersionName + "\\ext\\"));
            parse.WritePHPSessionSavePathToConf(mampPath + "bin\\php\\sessions\\");

            // phpMyAdmin's config takes the MySQL port as text.
            parse.WritemySQLPortToPhpMyAdminConf(data.mysqlport.ToString());
            parse.writePythonHomePath();
            parse.writePythonLibPath();

            // Called last, after every write, as in the window.
            parse.SaveChanges();
        }

        [Fact]
        public void ChangedPortsPHPVersionCacheAndDocumentRootReachTheConfigurationFiles()
        {
            string mampPath = InstallFolder.Setup();
            Parser parser = NewParser(mampPath);
            // The laid-out folder starts at php5.6.40 with opcache, so id 0 with apc is a real
            // change to check.
            Assert.Equal("php5.6.40", parser.GetPHPversion());
            Assert.Equal("opcache", parser.GetCacheName());

            MAMPSettings data = new MAMPSettings();
            data.apacheport = 8180;
            data.nginxport = 7180;
            data.mysqlport = 8190;
            data.PHPVersionID = 0;
            data.PHPCacheID = (int)Parser.phpCaches.apc;
            data.DocumentRoot = mampPath + "sites";

            // The engine maps ids using the Parser read before the change.
            DoParsingAndSaving(new PHPEngine(parser), data);

            // A new Parser reads what SaveChanges wrote.
            parser = NewParser(mampPath);
            Assert.Equal("8180", parser.getApachePortFromConf());
            Assert.Equal(mampPath + "sites", parser.getDocumentRootFromConf());
            Assert.Equal("php5.4.45", parser.GetPHPversion());
            Assert.Equal("8190", parser.GetMySQLPortFromConf());
            // The Nginx port comes back as an int and the others as text; the Nginx root is
            // compared with forward slashes.
            Assert.Equal(7180, parser.getNginxListenPort());
            Assert.Equal(FileManager.ChangeBackSlashToSlash(mampPath + "sites"), parser.getNginxDocumentRoot());
            Assert.Equal("apc", parser.GetCacheName());
            // The phpMyAdmin line is matched exactly as written, with the port in quotes and its
            // trailing comment.
            Assert.Contains("$cfg['Servers'][$i]['port'] = '8190'; // MySQL port", File.ReadAllText(mampPath + Constants.phpMyAdminFolder + "config.inc.php"));
        }

        /// <summary>
        /// The calls Preferences.SaveAllChanges makes.
        /// </summary>
        private static void SaveAllChanges(MAMPSettings data)
        {
            // Booleans are stored as Convert.ToString gives them, "True" or "False", and
            // ReadStartOptions turns them back with Convert.ToBoolean.
            Settings.SaveAppSetting("StartWhenMAMPStart", Convert.ToString(data.StartWhenMAMPStart));
            Settings.SaveAppSetting("StopWhenMAMPStop", Convert.ToString(data.StopWhenMAMPStop));
            Settings.SaveAppSetting("OpenStartPageOnMAMPStart", Convert.ToString(data.OpenStartPageOnMAMPStart));
            Settings.SaveAppSetting("CheckForMAMPPro", Convert.ToString(data.CheckForMAMPPro));
            Settings.SaveAppSetting("StartPageForMAMP", data.StartPageForMAMP);
            Settings.SaveAppSetting("WebServer", data.WebServer);
        }

        /// <summary>
        /// The start options as the control panel reads them into its settings.
        /// </summary>
        private static MAMPSettings ReadStartOptions()
        {
            MAMPSettings data = new MAMPSettings();
            data.StartWhenMAMPStart = Convert.ToBoolean(Settings.ReadAppSetting("StartWhenMAMPStart"));
            data.StopWhenMAMPStop = Convert.ToBoolean(Settings.ReadAppSetting("StopWhenMAMPStop"));
            data.OpenStartPageOnMAMPStart = Convert.ToBoolean(Settings.ReadAppSetting("OpenStartPageOnMAMPStart"));
            data.CheckForMAMPPro = Convert.ToBoolean(Settings.ReadAppSetting("CheckForMAMPPro"));
            data.StartPageForMAMP = Settings.ReadAppSetting("StartPageForMAMP");
            data.WebServer = Settings.ReadAppSetting("WebServer");
            return data;
        }

        [Fact]
        public void ChangedStartOptionsAreReadBackAfterSaving()
        {
            InstallFolder.Setup();
            // This snapshot of the saved options is written back in finally, so the original
            // settings return even when an assert fails.
            MAMPSettings old = ReadStartOptions();

            MAMPSettings data = ReadStartOptions();
            // Each boolean is flipped, the start page is lengthened and the web server is swapped
            // between Nginx and Apache, so every field differs from the snapshot.
            data.StartWhenMAMPStart = !data.StartWhenMAMPStart;
            data.StopWhenMAMPStop = !data.StopWhenMAMPStop;
            data.OpenStartPageOnMAMPStart = !data.OpenStartPageOnMAMPStart;
            data.CheckForMAMPPro = !data.CheckForMAMPPro;
            data.StartPageForMAMP = old.StartPageForMAMP + "phpinfo.php";
            data.WebServer = old.WebServer == Constants.nginx_app ? Constants.APP_APACHE : Constants.nginx_app;
            // MAMPSettings.Equals compares field values: it is false here and true for the
            // separately read copy below.
            Assert.False(data.Equals(old));

            try
            {
                SaveAllChanges(data);
                Assert.Equal(Convert.ToString(data.StartWhenMAMPStart), Settings.ReadAppSetting("StartWhenMAMPStart"));
                Assert.True(ReadStartOptions().Equals(data));
            }
            finally
            {
                SaveAllChanges(old);
            }
        }
    }
}

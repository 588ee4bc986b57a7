/*
 * Tests Parser, PHPEngine, FileManager and CheckAllPorts. The tests that touch files first call
 * InstallFolder.Setup, so each starts from the files that script lays out in the output folder.
 * All tests share that one folder, which is why parallel runs are turned off for the assembly.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using MAMP.Utility;
using Tests;
using Xunit;

namespace MAMP.Tests
{
    public class ControlPanelClassesTests
    {
        /// <summary>
        /// A fresh Parser reads the files as they are now, so the tests make a new one after
        /// SaveChanges to see what reached disk.
        /// </summary>
        private static Parser NewParser(string mampPath)
        {
            return new Parser(mampPath + Constants.apacheconfpath, mampPath + Constants.mysqlconfpath);
        }

        [Fact]
        public void ParserRewritesApacheMySQLPHPAndNginxPathsToTheInstallFolder()
        {
            string mampPath = InstallFolder.Setup();
            Parser parser = NewParser(mampPath);
            // Before any write, the laid-out configuration names another folder, so the path check
            // fails.
            Assert.False(parser.IsCurrentMAMPPathValid());

            parser.writeDocumentRootToConf(mampPath + "htdocs");
            parser.WriteServerRootToConf(mampPath + @"bin\apache");
            parser.writePHPIniDir(parser.GetPhpMax());
            parser.WritePHPExtensionDirToConf(mampPath + @"bin\php\" + parser.GetPhpMax() + @"\ext\");
            parser.WriteMySQLDataDirToConf(mampPath + @"db\mysql\");
            parser.writeNginxPIDPath();
            parser.writeNginxDocumentRoot(mampPath + "htdocs");
            parser.writeNginxErrorLog();
            Assert.True(parser.writeApachePortToConf("8081"));
            parser.SaveChanges();

            parser = NewParser(mampPath);
            Assert.True(parser.IsCurrentMAMPPathValid());
            Assert.Equal("8081", parser.getApachePortFromConf());
            Assert.Equal(mampPath + "htdocs", parser.getDocumentRootFromConf());
            // Both sides go through ChangeBackSlashToSlash, so the check holds whichever separator
            // the data dir is read back with.
            Assert.Equal(FileManager.ChangeBackSlashToSlash(mampPath + @"db\mysql\"), FileManager.ChangeBackSlashToSlash(parser.GetMySQLDataDirFromConf()));
            Assert.StartsWith(mampPath, parser.GetPHPIniDirFromConf());
            Assert.Equal(mampPath + "htdocs", parser.getNginxDocumentRoot());
            Assert.Contains(mampPath + "bin/nginx/logs/nginx.pid", parser.getNginxPIDPath());
            Assert.Contains(mampPath + "logs/nginx_error.log", parser.getNginxErrorLog());
            // After saving, the highest version's php.ini holds the install path.
            Assert.Contains(mampPath, File.ReadAllText(mampPath + @"conf\" + parser.GetPhpMax() + @"\php.ini"));
        }

        [Fact]
        public void MissingPHPIniIsCreatedFromTheTemplate()
        {
            string mampPath = InstallFolder.Setup();
            string phpini = mampPath + @"conf\php5.4.45\php.ini";
            File.Delete(phpini);

            // Confirm answers true when it had to create something. After the delete it recreates
            // php5.4.45's php.ini and returns true; the second call finds everything present and
            // returns false.
            Assert.True(NewParser(mampPath).ConfirmPHPDirectoriesAndConfigurationsExist());
            Assert.False(NewParser(mampPath).ConfirmPHPDirectoriesAndConfigurationsExist());

            // The third argument points the Parser's PHP reads and writes at that recreated
            // php.ini.
            Parser parser = new Parser(mampPath + Constants.apacheconfpath, mampPath + Constants.mysqlconfpath, phpini);
            Assert.True(parser.WritePHPErrorLogToConf(mampPath + @"logs\php_error.log"));
            parser.writeCacheToPHPIni("apc");
            Assert.Equal("apc", parser.GetCacheName());
        }

        [Fact]
        public void PHPEngineNamesVersionsAndCachesByTheirIds()
        {
            string mampPath = InstallFolder.Setup();
            PHPEngine engine = new PHPEngine(NewParser(mampPath));

            // Version ids index the version folders: 0 gives php5.4.45 and 1 gives php5.6.40.
            // Cache id 0 names nocache, and the opcache id names opcache.
            Assert.Equal("php5.4.45", engine.GetVersionName(0, 0));
            Assert.Equal("php5.6.40", engine.GetVersionName(1, 0));
            Assert.Equal("nocache", engine.GetCacheName(1, 0));
            Assert.Equal("opcache", engine.GetCacheName(0, (int)Parser.phpCaches.opcache));
            Assert.Equal(NewParser(mampPath).GetCacheName(), engine.GetCacheName(1, (int)NewParser(mampPath).GetCacheversion()));

            // a second folder for the same version is skipped, not a failed listing
            string duplicate = mampPath + @"bin\php\php56.40";
            Directory.CreateDirectory(duplicate);
            try
            {
                Assert.Equal(2, FileManager.PHPVersionsFromDirectory(false).Count);
            }
            finally
            {
                // Deleted in finally, so the extra folder is gone even when the count assert
                // fails.
                Directory.Delete(duplicate);
            }
        }

        [Fact]
        public void CreateOnlyFullPathNoFileNameCutsOnlyTheFileNameAtTheEnd()
        {
            // With a trailing slash no file name is cut, even though "app" occurs in the path;
            // "/tmp/app/app" loses only its last "app".
            Assert.Equal("/tmp/app/logs/", FileManager.CreateOnlyFullPathNoFileName("/tmp/app/logs/", "app", null));
            Assert.Equal("/tmp/app/", FileManager.CreateOnlyFullPathNoFileName("/tmp/app/app", "app", null));
        }

        [Fact]
        public void CheckAllPortsReportsTheFirstBusyPortElseCallsOK()
        {
            string failedApp = null;
            int failedPort = 0;
            bool ok = false;
            // Port 0 lets the OS pick a free port, which the listener keeps busy until finally.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int busy = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                // Apache gets 65011 and MySQL the busy port, so the failure handler receives
                // APP_MYSQL with that port and the OK handler is not called. The asserts right
                // after show that the handlers run before StartCheckingPorts returns.
                new CheckAllPorts(() => ok = true, (app, port) => { failedApp = app; failedPort = port; }, 65011, busy).StartCheckingPorts();
                Assert.Equal(Constants.APP_MYSQL, failedApp);
                Assert.Equal(busy, failedPort);
                Assert.False(ok);

                // With both ports busy, the basic check reports Apache, the first port checked.
                new CheckAllPorts(() => ok = true, (app, port) => { failedApp = app; failedPort = port; }, busy, busy).StartBasicCheckingPorts();
                Assert.Equal(Constants.APP_APACHE, failedApp);
            }
            finally
            {
                listener.Stop();
            }
            // Once the listener is stopped, two free ports make the OK handler run.
            new CheckAllPorts(() => ok = true, (app, port) => failedApp = app, 65011, 65012).StartCheckingPorts();
            Assert.True(ok);
        }
    }
}

/*
 * Exercises the server start and stop paths end to end against a prepared install folder. Setup
 * writes the folder's own paths into the Apache, Nginx and MySQL configuration and saves them.
 * StartAndStop then starts a web server with MySQL through ProccessStartManager, checks the
 * processes and busy ports, and stops them through a second manager. The theory deletes one server
 * binary and expects the start to reach the exception callback instead of the started callback.
 */
using System;
using System.IO;
using MAMP.Interfaces;
using MAMP.Model;
using MAMP.Utility;
using stopProcessesMAMP;
using Tests;
using Xunit;

namespace MAMP.Tests
{
    /// <summary>
    /// Starts and stops the stand-in servers as ControlPanel.PortChecksOK and TerminateActiveServers
    /// do.
    /// </summary>
    public class ServerStartStopTests
    {
        /// <summary>
        /// An install folder whose configuration names it, as the control panel leaves it.
        /// </summary>
        internal static Parser Setup()
        {
            string mampPath = InstallFolder.Setup();
            Parser parser = new Parser(mampPath + Constants.apacheconfpath, mampPath + Constants.mysqlconfpath);
            parser.WriteMySQLBaseDirToConf(mampPath + @"bin\mysql\");
            parser.WriteMySQLDataDirToConf(mampPath + @"db\mysql\");
            parser.WriteMySQLLogErrorToConf(mampPath + @"logs\mysql_error_log.err");
            parser.writeDocumentRootToConf(mampPath + "htdocs");
            parser.writeNginxDocumentRoot(mampPath + "htdocs");
            parser.writeNginxPIDPath();
            parser.SaveChanges();
            // The writes above are only staged until SaveChanges, so a fresh Parser is returned to
            // read the text that actually reached disk.
            return new Parser(mampPath + Constants.apacheconfpath, mampPath + Constants.mysqlconfpath);
        }

        private static void StartAndStop(IWebServer webServer, Parser parser, string processName)
        {
            string dataDir = parser.GetMySQLDataDirFromConf();
            bool started = false;
            Exception failure = null;

            // The first callback flags success and the second captures the exception, so the waits
            // below can tell the two outcomes apart.
            new ProccessStartManager(() => started = true, e => failure = e, dataDir, 0, null, Settings.GetAllUsersDBFolder()).StartProcesses(webServer);

            // Waiting for either callback lets a failed start surface at Assert.Null with its
            // exception, instead of waiting for a started flag that never comes.
            InstallFolder.WaitUntil(() => started || failure != null);
            Assert.Null(failure);
            Assert.True(webServer.IsRunning());
            // the servers' children may still be starting
            InstallFolder.WaitUntil(() => ProccessHelper.GetProccessIDsByName(processName).Count == 2 && ProccessHelper.IsProcessActiveByNameAndPort(processName, webServer.GetPort(), null));
            // Nginx is expected to bring up two php-cgi processes and Apache none, so the same
            // helper checks PHP for both server kinds.
            InstallFolder.WaitUntil(() => ProccessHelper.GetProccessIDsByName(Constants.PROC_PHP_CGI).Count == (webServer is NginxWebServer ? 2 : 0));
            // MySQL must be listening on 8889 and be the instance that uses this configuration's
            // data directory.
            Assert.True(ProccessHelper.IsProcessActiveByNameAndPort(Constants.PROC_MYSQL, 8889, dataDir));
            string busyApp = null;
            // The busy callback stores the app name joined to the port, for example the Apache
            // label followed by 8888. A later report overwrites an earlier one. Even with Nginx on
            // the port, the Apache label is expected.
            new CheckAllPorts(() => { }, (app, port) => busyApp = app + port, webServer.GetPort(), 8889).StartCheckingPorts();
            Assert.Equal(Constants.APP_APACHE + webServer.GetPort(), busyApp);

            bool finished = false;
            bool stopped = false;
            // Stopping uses the overload that takes the MySQL port, and both the manager's
            // callback and StopProcesses' own callback must fire before the process checks.
            new ProccessStartManager(() => finished = true, 8889, dataDir, 0, null, Settings.GetAllUsersDBFolder()).StopProcesses(() => stopped = true, webServer);

            InstallFolder.WaitUntil(() => finished && stopped);
            InstallFolder.WaitUntil(() => ProccessHelper.GetProccessIDsByName(processName).Count == 0 && ProccessHelper.GetProccessIDsByName(Constants.PROC_MYSQL).Count == 0);
            // The error log path was written into my.ini by Setup, and the shutdown line there
            // shows that MySQL stopped cleanly rather than being killed.
            Assert.Contains(": Shutdown complete", File.ReadAllText(Settings.GetBaseMampPath() + @"logs\mysql_error_log.err"));
        }

        [Fact]
        public void StartsAndStopsApacheAndMySQL()
        {
            Parser parser = Setup();
            StartAndStop(new ApacheWebServer(parser), parser, Constants.PROC_APACHE);
        }

        [Fact]
        public void StartsAndStopsNginxWithPHPAndMySQL()
        {
            Parser parser = Setup();
            StartAndStop(new NginxWebServer(parser), parser, Constants.PROC_NGINX);
            // Kill returns before a killed php-cgi has left the process list
            InstallFolder.WaitUntil(() => ProccessHelper.GetProccessIDsByName(Constants.PROC_PHP_CGI).Count == 0);
        }

        [Theory]
        [InlineData(@"bin\apache\bin\httpd.exe")]
        [InlineData(@"bin\mysql\bin\mysqld.exe")]
        public void AServerThatCannotStartReachesTheExceptionHandler(string program)
        {
            Parser parser = Setup();
            // Removing either httpd or mysqld must make the start fail through the exception
            // callback.
            File.Delete(Settings.GetBaseMampPath() + program);
            bool started = false;
            Exception failure = null;

            new ProccessStartManager(() => started = true, e => failure = e, parser.GetMySQLDataDirFromConf(), 0, null, Settings.GetAllUsersDBFolder()).StartProcesses(new ApacheWebServer(parser));

            InstallFolder.WaitUntil(() => failure != null);
            Assert.False(started);
            // Either way no MySQL process may be left running.
            Assert.Empty(ProccessHelper.GetProccessIDsByName(Constants.PROC_MYSQL));
            // When only mysqld is missing, Apache may already be up, so its processes are killed
            // to leave no httpd behind for the next test.
            foreach (int pid in ProccessHelper.GetProccessIDsByName(Constants.PROC_APACHE))
            {
                ProccessHelper.KillProcessAndChildren(pid);
            }
            InstallFolder.WaitUntil(() => ProccessHelper.GetProccessIDsByName(Constants.PROC_APACHE).Count == 0);
        }
    }
}

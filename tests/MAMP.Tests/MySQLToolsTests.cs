/*
 * Runs mysqlcheck, MySQLDBConnection and mysql_upgrade against one MariaDB server on port 8889,
 * with user root and password root. xUnit creates RunningMySQL once for the class through
 * IClassFixture and passes it to the constructor. All tests therefore share the server and its
 * DataDir, and its Dispose stops the server with mysqladmin after the last test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using MAMP.Model;
using MAMP.Utility;
using stopProcessesMAMP;
using ProcessEventArgs = MAMP.Model.ProcessEventArgs;
using Tests;
using Xunit;

namespace MAMP.Tests
{
    /// <summary>
    /// MariaDB started through the install folder's mysqld.exe, shut down after the tests.
    /// </summary>
    public class RunningMySQL : IDisposable
    {
        /// <summary>
        /// The data dir that my.ini names; it identifies the server process and holds
        /// mysql_upgrade_info.
        /// </summary>
        public string DataDir;

        public RunningMySQL()
        {
            DataDir = ServerStartStopTests.Setup().GetMySQLDataDirFromConf();
            string mampPath = Settings.GetBaseMampPath();
            // --defaults-file makes mysqld read the install folder's my.ini, so it uses that port
            // and data dir.
            ProcessStartHelper.DoShellExecuteCommandProcessIDErrorResultHandler(mampPath, @"bin\mysql\bin\mysqld.exe", " --defaults-file=\"" + mampPath + Constants.mysqlconfpath + "\"", null, null);
            // The wait needs a mysqld that matches the name, port 8889 and DataDir, so a server
            // from another folder does not count; it fails after 30 seconds.
            InstallFolder.WaitUntil(() => ProccessHelper.IsProcessActiveByNameAndPort(Constants.PROC_MYSQL, 8889, DataDir));
        }

        public void Dispose()
        {
            // StopMysqlCommand is a format string whose port placeholder gets 8889.
            ProcessStartHelper.DoShellExecuteCommandWithResultNonThread(Settings.GetBaseMampPath(), @"bin\mysql\bin\mysqladmin.exe", string.Format(Settings.ReadAppSetting("StopMysqlCommand"), 8889));
        }
    }

    public class MySQLToolsTests : IClassFixture<RunningMySQL>
    {
        private RunningMySQL mysql;

        public MySQLToolsTests(RunningMySQL mysql)
        {
            this.mysql = mysql;
        }

        [Fact]
        public void CheckStreamsEachLineThenCallsTheResultHandlerAndAMissingToolTheExceptionHandler()
        {
            List<string> lines = new List<string>();
            string result = null;
            Exception failure = null;
            // The handler may run on a thread other than the test's, so the adds are locked.
            EventHandler<ProcessEventArgs> chunk = (sender, e) => { lock (lines) lines.Add(e.message); };

            ProcessStartHelper.DoShellExecuteCommandErrorResultEventOutput(Settings.GetBaseMampPath(), @"bin\mysql\bin\mysqlcheck.exe", " " + Settings.ReadAppSetting("CheckMysqlCommand"), s => result = s, e => failure = e, chunk);

            InstallFolder.WaitUntil(() => result != null);
            Assert.Null(failure);
            Assert.Contains(lines, line => line.StartsWith("mysql.user") || line.StartsWith("mysql.db"));
            // The result is every streamed line, each followed by a newline: lines "a" and "b"
            // give "a", newline, "b", newline.
            Assert.Equal(string.Join(Environment.NewLine, lines) + Environment.NewLine, result);

            // A tool that does not exist reaches the exception handler, and the result handler is
            // not called.
            ProcessStartHelper.DoShellExecuteCommandErrorResultEventOutput(Settings.GetBaseMampPath(), @"bin\mysql\bin\nosuchtool.exe", " ", s => result = "called", e => failure = e, chunk);
            InstallFolder.WaitUntil(() => failure != null);
            Assert.NotEqual("called", result);
        }

        [Fact]
        public void ConnectionTellsTheRightPasswordFromAWrongOneAndExecutesStatements()
        {
            Assert.True(new MySQLDBConnection("localhost", "mysql", "root", "root", 8889).TestConnection());
            // A wrong password gives false rather than an exception.
            Assert.False(new MySQLDBConnection("localhost", "mysql", "root", "wrong", 8889).TestConnection());

            MySQLDBConnection connection = new MySQLDBConnection("127.0.0.1", "mysql", "root", "root", 8889);
            Assert.True(connection.Execute("FLUSH PRIVILEGES;", true));
            Assert.False(connection.Execute("SELECT * FROM no_such_table", true));
        }

        [Fact]
        public void UpgradeToolReturnsItsPidAtOnceAndVersionFilesGiveTheVersions()
        {
            string upgradeInfo = mysql.DataDir + "mysql_upgrade_info";
            // Deleted first, so the file read below is the one this run of mysql_upgrade writes.
            File.Delete(upgradeInfo);
            string args = " " + string.Format(Constants.mysqlCmdUpgradeMysqlCommand, "root", "8889");

            // This variant returns the process id at once, without waiting for the tool to end.
            int pid = ProcessStartHelper.DoShellExecuteCommandErrorResultEventOutputBlockUIForSimpleNoWait(Settings.GetBaseMampPath(), @"bin\" + Constants.APP_MYSQL + @"\bin\mysql_upgrade.exe", args, null, null, null);

            Assert.True(pid > 0);
            // Mono keeps its own children findable by id after they end, so the list is asked.
            InstallFolder.WaitUntil(() => !Array.Exists(Process.GetProcesses(), p => p.Id == pid));
            // The text this server writes maps to VersionUnknown, while a 5.5 or 5.6 version
            // string maps to its own value.
            Assert.Equal(MySQLVersion.VersionUnknown, MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText(File.ReadAllText(upgradeInfo)));
            Assert.Equal(MySQLVersion.Version55, MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText("5.5.62"));
            Assert.Equal(MySQLVersion.Version56, MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText(Constants.MySQLVersion56));
        }
    }
}

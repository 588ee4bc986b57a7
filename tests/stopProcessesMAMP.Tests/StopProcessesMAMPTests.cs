/*
 * Drives the stopProcessesMAMP program and its ProccessHelper against httpd and mysqld started
 * directly from the install folder. Setup points my.ini at this folder and clears the MySQL error
 * log. StartApache and StartMySQL launch the servers and wait until they are up. The tests then
 * check that the program stops both cleanly, how pid files are read, and that a process counts as
 * active only when its pid matches the pid file.
 */
using System;
using System.Diagnostics;
using System.IO;
using MAMP.Utility;
using Tests;
using Xunit;

namespace stopProcessesMAMP.Tests
{
    public class StopProcessesMAMPTests
    {
        /// <summary>
        /// Set by Setup and read by the shutdown test, so Setup must run first.
        /// </summary>
        private static string mysqlLog;

        /// <summary>
        /// An install folder whose my.ini names it, as checkMAMPservers leaves it.
        /// </summary>
        private static string Setup()
        {
            string mampPath = InstallFolder.Setup();
            string myini = mampPath + Constants.mysqlconfpath;
            // mysqld reads its paths from my.ini, so they are moved from the other folder to this
            // one before it starts.
            File.WriteAllText(myini, File.ReadAllText(myini).Replace("C:/MAMP/", mampPath));
            mysqlLog = mampPath + "logs/mysql_error_log.err";
            // Deleting the old log means the "Shutdown complete" check sees only this run's
            // shutdown.
            File.Delete(mysqlLog);
            return mampPath;
        }

        private static void Start(string exe, string args)
        {
            Process.Start(new ProcessStartInfo(Settings.GetBaseMampPath() + exe, args) { UseShellExecute = false });
        }

        private static void StartApache()
        {
            Start(@"bin\apache\bin\httpd.exe", "-f \"" + Settings.GetBaseMampPath() + Constants.apacheconfpath + "\"");
            // Apache counts as up once the parent and its child httpd both exist.
            InstallFolder.WaitUntil(() => ProccessHelper.GetProccessIDsByName(Constants.PROC_APACHE).Count == 2);
        }

        private static void StartMySQL()
        {
            Start(@"bin\mysql\bin\mysqld.exe", "--defaults-file=\"" + Settings.GetBaseMampPath() + Constants.mysqlconfpath + "\"");
            // MySQL counts as up once port 8889 accepts connections.
            InstallFolder.WaitUntil(() => NetworkHelper.CheckIfLocalPortIsOpen(8889));
        }

        [Fact]
        public void StopsApacheWithItsChildAndShutsDownMySQLCleanly()
        {
            Setup();
            StartApache();
            StartMySQL();
            Assert.True(ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL));

            // The program receives the MySQL port as its only argument and must end both httpd
            // processes and mysqld.
            typeof(ProccessHelper).Assembly.EntryPoint.Invoke(null, new object[] { new string[] { "8889" } });

            InstallFolder.WaitUntil(() => ProccessHelper.GetProccessIDsByName(Constants.PROC_APACHE).Count == 0 && ProccessHelper.GetProccessIDsByName(Constants.PROC_MYSQL).Count == 0);
            Assert.Contains(": Shutdown complete", File.ReadAllText(mysqlLog));
        }

        [Fact]
        public void ReadsEachServersPidFromItsPidFile()
        {
            string mampPath = Setup();
            // The MySQL pid file is named after the machine.
            string mysqlpidfile = mampPath + Constants.mysqlprocesspidpath + Environment.MachineName + ".pid";
            File.Delete(mampPath + Constants.apacheprocesspidpath);
            File.Delete(mysqlpidfile);
            // When a server's pid file is missing, the reader returns -1.
            Assert.Equal(-1, ProccessHelper.GetLatestProcessID(Constants.PROC_APACHE));
            Assert.Equal(-1, ProccessHelper.GetLatestProcessID(Constants.PROC_MYSQL));

            // The Nginx logs folder may not exist yet, so it is created before its pid file is
            // written.
            Directory.CreateDirectory(mampPath + @"bin\nginx\logs");
            // A trailing newline is tolerated: "101\n" reads as 101.
            File.WriteAllText(mampPath + Constants.apacheprocesspidpath, "101\n");
            File.WriteAllText(mampPath + Constants.NginxProcessPidPath, "102");
            File.WriteAllText(mysqlpidfile, "103\n");
            Assert.Equal(101, ProccessHelper.GetLatestProcessID(Constants.PROC_APACHE));
            Assert.Equal(102, ProccessHelper.GetLatestProcessID(Constants.PROC_NGINX));
            Assert.Equal(103, ProccessHelper.GetLatestProcessID(Constants.PROC_MYSQL));
            File.Delete(mysqlpidfile);
        }

        [Fact]
        public void CountsAProcessActiveOnlyWhenItsPidIsThePidFiles()
        {
            string mampPath = Setup();
            StartApache();
            string pidfile = mampPath + Constants.apacheprocesspidpath;
            string pid = File.ReadAllText(pidfile);
            Assert.True(ProccessHelper.IsProcessActiveByName(Constants.PROC_APACHE));
            // The child is found in memory from the parent pid in the pid file.
            Assert.True(ProccessHelper.IsChildProcessActiveInMemory(Constants.PROC_APACHE, Convert.ToInt32(pid.Trim())));

            // With the test's own pid in the file, httpd is still running but no longer counts as
            // active, and the same holds with no pid file at all.
            File.WriteAllText(pidfile, Process.GetCurrentProcess().Id.ToString());
            Assert.False(ProccessHelper.IsProcessActiveByName(Constants.PROC_APACHE));
            File.Delete(pidfile);
            Assert.False(ProccessHelper.IsProcessActiveByName(Constants.PROC_APACHE));

            // The real pid is written back before the process tree is killed through it.
            File.WriteAllText(pidfile, pid);
            ProccessHelper.KillProcessAndChildren(Convert.ToInt32(pid.Trim()));
            InstallFolder.WaitUntil(() => ProccessHelper.GetProccessIDsByName(Constants.PROC_APACHE).Count == 0);
        }
    }
}

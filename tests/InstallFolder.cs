using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Lays out the stand-in install folder (stubs/setup) in the test output folder, which is
    /// the programs' Settings.GetBaseMampPath().
    /// </summary>
    public static class InstallFolder
    {
        public static string Setup()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string root = folder;
            while (!File.Exists(Path.Combine(root, "stubs", "setup")))
            {
                root = Path.GetDirectoryName(root);
            }
            Process setup = Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(root, "stubs", "setup") + "\" \"" + folder + "\"") { UseShellExecute = false });
            setup.WaitForExit();
            Assert.Equal(0, setup.ExitCode);
            return folder + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Polls the check for up to 30 seconds, then asserts it.
        /// </summary>
        public static void WaitUntil(Func<bool> check)
        {
            for (int i = 0; i < 60 && !check(); i++)
            {
                Thread.Sleep(500);
            }
            Assert.True(check());
        }
    }
}

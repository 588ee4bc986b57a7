using System;
using System.IO;
using Microsoft.Win32;
using MAMP.Utility;

namespace MAMP.Helpers
{
    /// <summary>
    /// Finds the Visual C++ runtimes the bundle's servers need. The 2012 and 2015 runtimes are
    /// needed only on Vista or newer.
    /// </summary>
    public class CheckVisualCppRuntimes
    {
        public bool IsVC2008 { get; set; }
        public bool IsVC2010 { get; set; }
        public bool IsVC2012 { get; set; }
        public bool IsVC2015 { get; set; }
        public bool IsSuccess { get; set; }
        public bool IsVistaOrNewer { get; set; }

        public CheckVisualCppRuntimes(string mampBasePath, bool isVistaOrNewer)
        {
            IsVistaOrNewer = isVistaOrNewer;
        }

        /// <summary>
        /// Looks up every runtime and returns IsSuccess: true when all the runtimes needed on
        /// this system are installed.
        /// </summary>
        public bool CheckIfAllRuntimesAreOk()
        {
            IsVC2008 = IsVC2008Installed();
            IsVC2010 = IsRuntimeInstalled("10.0");
            IsVC2012 = IsRuntimeInstalled("11.0");
            IsVC2015 = IsRuntimeInstalled("14.0");

            IsSuccess = IsVC2008 && IsVC2010 && (!IsVistaOrNewer || (IsVC2012 && IsVC2015));
            return IsSuccess;
        }

        /// <summary>
        /// The 2008 runtime is installed side by side: its msvcr90 folder is under WinSxS.
        /// </summary>
        private static bool IsVC2008Installed()
        {
            try
            {
                string winSxS = Path.Combine(Environment.GetEnvironmentVariable("windir") ?? string.Empty, "WinSxS");
                return Directory.Exists(winSxS) && Directory.GetDirectories(winSxS, "*microsoft.vc90.crt*").Length > 0;
            }
            catch (Exception ex)
            {
                SimpleLogger.Add2LogDirectly("VC2008 runtime check failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// True when the redistributable of that Visual Studio version has Installed=1 for x86
        /// or x64, in the 32-bit or 64-bit registry view.
        /// </summary>
        private static bool IsRuntimeInstalled(string version)
        {
            string[] roots = { @"SOFTWARE\Microsoft\VisualStudio\", @"SOFTWARE\WOW6432Node\Microsoft\VisualStudio\" };
            // VS 2010's redistributable writes VCRedist; later ones write Runtimes.
            string[] kinds = { @"\VC\Runtimes\", @"\VC\VCRedist\" };
            string[] platforms = { "x86", "x64" };

            try
            {
                foreach (string root in roots)
                {
                    foreach (string kind in kinds)
                    {
                        foreach (string platform in platforms)
                        {
                            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(root + version + kind + platform))
                            {
                                if (key != null && Convert.ToInt32(key.GetValue("Installed", 0)) == 1)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SimpleLogger.Add2LogDirectly("VC " + version + " runtime check failed: " + ex.Message);
            }

            return false;
        }
    }
}

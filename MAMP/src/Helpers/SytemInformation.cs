using System;
using stopProcessesMAMP;

namespace MAMP.Helpers
{
    /// <summary>
    /// Facts about the running operating system.
    /// </summary>
    public static class SytemInformation
    {
        public static OSDetails GetOSDetails()
        {
            OperatingSystem os = Environment.OSVersion;
            OSDetails details = new OSDetails();
            details.Major = os.Version.Major;
            details.Minor = os.Version.Minor;
            // Windows Vista is version 6.0; other systems have no such limit.
            bool isWindows = os.Platform == PlatformID.Win32NT;
            details.VistaOrNewer = !isWindows || details.Major >= 6;
            return details;
        }

        /// <summary>
        /// A few lines, joined with '\n', describing the system the program runs on.
        /// </summary>
        public static string SysInfo()
        {
            string[] lines =
            {
                "OS version: " + Environment.OSVersion.ToString(),
                "64-bit OS: " + Environment.Is64BitOperatingSystem.ToString(),
                "64-bit process: " + Environment.Is64BitProcess.ToString(),
                "Processor count: " + Environment.ProcessorCount.ToString(),
                "CLR version: " + Environment.Version.ToString(),
                "Machine name: " + Environment.MachineName,
                "User: " + Environment.UserDomainName + "\\" + Environment.UserName
            };
            return string.Join("\n", lines);
        }
    }
}

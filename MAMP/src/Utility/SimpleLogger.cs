using System;

namespace MAMP.Utility
{
    /// <summary>
    /// Appends timestamped lines to a log file in the install folder's logs.
    /// </summary>
    public static class SimpleLogger
    {
        static readonly object locker = new object();

        public static void Add2LogDirectly(string text)
        {
            Add2LogDirectly(Settings.GetGeneralMAMPLogsFolder() + "mamp_simple.log", text);
        }

        public static void Add2LogDirectly(string logFile, string text)
        {
            lock (locker)
            {
                FileManager.AppendTextToFile(logFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + text + Environment.NewLine);
            }
        }
    }
}

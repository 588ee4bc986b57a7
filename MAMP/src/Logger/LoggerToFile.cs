using MAMP.Utility;

namespace Logger
{
    /// <summary>
    /// Writes typed entries ("I", "E", ...) to a log file in the install folder's logs.
    /// </summary>
    public class LoggerToFile : ILogger
    {
        private string logFile;

        public LoggerToFile(string logFileName)
        {
            logFile = Settings.GetGeneralMAMPLogsFolder() + logFileName;
        }

        public void Add2Log(string type, string entry)
        {
            SimpleLogger.Add2LogDirectly(logFile, "[" + type + "] " + entry);
        }

        public void AddToLog(string Type, string Entry)
        {
            Add2Log(Type, Entry);
        }
    }
}

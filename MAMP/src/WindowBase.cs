using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using AutoMapper;
using MAMP.Interfaces;
using MAMP.Model;
using MAMP.Utility;
using MAMP.Utility.ServiceHelper;
using stopProcessesMAMP;

namespace MAMP
{
    /// <summary>
    /// What the control panel's windows share: their logger, settings, parser, handlers and the
    /// choice of web server.
    /// </summary>
    public class WindowBase : AbstractWindow
    {
        public delegate void HandleMAMPSettings(MAMPSettings settings);

        /// <summary>
        /// Hands settings back to the main window, e.g. the snapshot when Preferences is cancelled.
        /// </summary>
        public static HandleMAMPSettings handleMAMPSettings;
        public static int intPHPVersionSelected;

        protected Logger.LoggerToFile aw;
        protected Logger.LoggerToFile log;
        public MAMPSettings data { get; set; }
        public Parser ParserConfiguration { get; set; }

        public HandleRequest finishedrequest;
        public HandleRequest startFailed;
        public HandleRequest stoppingServers;
        protected NetworkHelper.HandleRequest portCheckOKHandler;
        protected NetworkHelper.HandleError portCheckFailedHandler;
        protected Thread threadApacheStart;
        protected Thread threadMYSQLStart;

        protected Dictionary<string, string> dictChanges = new Dictionary<string, string>();

        static WindowBase()
        {
            // AutoMapper takes its configuration once per process.
            Mapper.Initialize(cfg => cfg.CreateMap<MAMPSettings, MAMPSettings>());
        }

        public WindowBase()
        {
            aw = new Logger.LoggerToFile(Constants.mampFreeLogFile);
            log = aw;
        }

        /// <summary>
        /// The web server the settings name: Nginx for Constants.nginx_app, else Apache.
        /// </summary>
        public IWebServer ChooseWebServer(string name, Parser parser)
        {
            if (name == Constants.nginx_app)
            {
                return new NginxWebServer(parser);
            }
            return new ApacheWebServer(parser);
        }

        public void OpenDocumentOnSystem(string path)
        {
            try
            {
                OpenDocumentOnSystemWithException(path);
            }
            catch (System.Exception ex)
            {
                aw.Add2Log("E", "Could not open " + path + ": " + ex.Message);
            }
        }

        public void OpenDocumentOnSystemWithException(string path)
        {
            Process.Start(path);
        }

        protected void ClearDictionary()
        {
            dictChanges.Clear();
        }

        protected string GetBaseMampPath()
        {
            return Settings.GetBaseMampPath();
        }
    }
}

using System;
using MAMP.Interfaces;
using MAMP.Utility;
using stopProcessesMAMP;

namespace MAMP.Model
{
    /// <summary>
    /// Apache with PHP as its module, started with the install folder's httpd.conf.
    /// </summary>
    public class ApacheWebServer : BaseWebServer, IWebServer
    {
        private Parser parser;

        public ApacheWebServer(Parser parser)
        {
            this.parser = parser;
            PhpVersion = parser.GetPHPversion();
        }

        public string GetName()
        {
            return Constants.APP_APACHE;
        }

        public int GetPort()
        {
            return Convert.ToInt32(parser.getApachePortFromConf());
        }

        public bool IsRunning()
        {
            return ProccessHelper.IsProcessActiveByName(Constants.PROC_APACHE);
        }

        public void StartProcesses()
        {
            string mampPath = Settings.GetBaseMampPath();
            ProcessStartHelper.DoShellExecuteCommandProcessIDErrorResultHandler(mampPath, @"bin\apache\bin\httpd.exe", " -f \"" + mampPath + Constants.apacheconfpath + "\"", ApacheStarted, OperationException);
        }

        /// <summary>
        /// Apache serves through a child process, so the start is done once the child is there.
        /// </summary>
        private void ApacheStarted(int ProcID)
        {
            if (!WaitFor(() => ProccessHelper.IsChildProcessActiveInMemory(Constants.PROC_APACHE, ProcID)))
            {
                OperationFailed();
            }
            OperationSuccess();
        }

        public void StopProcesses()
        {
            ProccessHelper.KillProcessAndChildren((int)ProccessHelper.GetLatestProcessID(Constants.PROC_APACHE));
            OperationSuccess();
        }
    }
}

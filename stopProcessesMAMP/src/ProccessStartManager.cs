/*
 * Orchestrates starting and stopping the web server and MySQL as a chain of callbacks. Starting
 * runs on a BackgroundWorker: StartApache hands StartMySQL to the IWebServer as its next step and
 * starts the server, or calls StartMySQL directly when the server is already running. StartMySQL
 * launches mysqld.exe unless the recorded instance is already running, and finishedrequest ends
 * the chain. Stopping runs on a new thread: the web server is stopped with StopMySQL as its next
 * step, then MySQL is shut down through mysqladmin and polled. Start and stop share the request
 * and webServer fields, so overlapping calls replace each other's chain.
 */
using MAMP.Interfaces;
using MAMP.Utility;
using ServiceHelper = MAMP.Utility.ServiceHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace stopProcessesMAMP
{
    public class ProccessStartManager
    {
        /// <summary>
        /// Next step handed to the web server or to mysqladmin. It is StartMySQL during start and
        /// StopMySQL during stop, and StopMySQL replaces it with MySQLStoppped.
        /// </summary>
        ServiceHelper.HandleRequest request;
        /// <summary>
        /// Called at the end of both chains, including after a failed MySQL stop, so waiting
        /// callers are released.
        /// </summary>
        public ServiceHelper.HandleRequest finishedrequest;
        public ServiceHelper.HandleErrorRequest simpleExceptionHandler { get; set; }
        /// <summary>
        /// Reports start errors when the instance was given no exception handler.
        /// </summary>
        public static ServiceHelper.HandleErrorRequest exceptionHandler;
        BackgroundWorker workerServicesStart;
        /// <summary>
        /// Set only by the constructors that take a port; otherwise it stays 0 and StopMySQL
        /// formats the stop command with 0.
        /// </summary>
        int mysqlport;
        string mySQLDataDir;
        int mampProPort;
        string mampProMySQLPassword;
        string allUsersDBFolder;
        public ProccessStartManager(ServiceHelper.HandleRequest finishedrequest, ServiceHelper.HandleErrorRequest exceptionHandler, string mySQLDataDir = null)
        {
            this.finishedrequest = finishedrequest;
            this.simpleExceptionHandler = exceptionHandler;
            this.mySQLDataDir = mySQLDataDir;

            workerServicesStart = new BackgroundWorker();
            workerServicesStart.DoWork += new DoWorkEventHandler(workerServicesStart_DoWork);
            workerServicesStart.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerServicesStart_RunWorkerCompleted);
        }

        /// <summary>
        /// Leaves simpleExceptionHandler null, so start errors reported by RunWorkerCompleted go to
        /// the static exceptionHandler when one is set.
        /// </summary>
        public ProccessStartManager(ServiceHelper.HandleRequest finishedrequest, int mysqlport, string mySQLDataDir = null)
        {
            this.finishedrequest = finishedrequest;
            this.mySQLDataDir = mySQLDataDir;

            workerServicesStart = new BackgroundWorker();
            workerServicesStart.DoWork += new DoWorkEventHandler(workerServicesStart_DoWork);
            workerServicesStart.RunWorkerCompleted += new RunWorkerCompletedEventHandler(workerServicesStart_RunWorkerCompleted);
            this.mysqlport = mysqlport;
        }

        /// <summary>
        /// These overloads also keep the Pro edition's MySQL port and password and its all-users
        /// database folder, so stopping also stops a mysqld that runs on that folder.
        /// </summary>
        public ProccessStartManager(ServiceHelper.HandleRequest finishedrequest, ServiceHelper.HandleErrorRequest exceptionHandler, string mySQLDataDir, int mampProPort, string mampProMySQLPassword, string allUsersDBFolder) : this(finishedrequest, exceptionHandler, mySQLDataDir)
        {
            this.mampProPort = mampProPort;
            this.mampProMySQLPassword = mampProMySQLPassword;
            this.allUsersDBFolder = allUsersDBFolder;
        }

        public ProccessStartManager(ServiceHelper.HandleRequest finishedrequest, int mysqlport, string mySQLDataDir, int mampProPort, string mampProMySQLPassword, string allUsersDBFolder) : this(finishedrequest, mysqlport, mySQLDataDir)
        {
            this.mampProPort = mampProPort;
            this.mampProMySQLPassword = mampProMySQLPassword;
            this.allUsersDBFolder = allUsersDBFolder;
        }

        /// <summary>
        /// The exception is stored in Result instead of propagating, so e.Error stays null and
        /// RunWorkerCompleted has to inspect Result. "OK" only means StartApache returned; MySQL
        /// may still be started later through the web server's continuation.
        /// </summary>
        private void workerServicesStart_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                this.StartApache();
                e.Result = "OK";
            } // will be run on the thread pool 

            catch (Exception ex)
            {
                e.Result = ex;
            }
        }

        /// <summary>
        /// The per-instance handler takes precedence over the static one. With neither set, the
        /// error is dropped.
        /// </summary>
        private void workerServicesStart_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ServiceHelper.HandleErrorRequest handler = simpleExceptionHandler ?? exceptionHandler;
            if (e.Result is Exception && handler != null)
            {
                handler((Exception)e.Result);
            }
        }

        /// <summary>
        /// RunWorkerAsync throws InvalidOperationException while the worker is still busy, so a
        /// second start before the first completes fails.
        /// </summary>
        public void StartProcesses(IWebServer webServer)
        {
            this.webServer = webServer;
            workerServicesStart.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a new foreground thread, which keeps the process alive until it ends. The
        /// request parameter is invoked after StopApache returns and is separate from the request
        /// field.
        /// </summary>
        public void StopProcesses(ServiceHelper.HandleRequest request, IWebServer server)
        {
            this.webServer = server;
            Thread t = new Thread(new ThreadStart(() =>
            {

                StopApache();
                if (request != null)
                {
                    request();
                }

            }));

            t.Start();

        }

        #region start
        private IWebServer webServer;
        /// <summary>
        /// Registers StartMySQL as the web server's continuation before calling StartProcesses.
        /// When and whether it runs is up to the IWebServer implementation. If the server already
        /// runs, MySQL is started right away on the worker thread.
        /// </summary>
        void StartApache()
        {
            this.request = new ServiceHelper.HandleRequest(StartMySQL);
            this.webServer.SetNextProgramEntity(this.request);
            if (!webServer.IsRunning())
            {
                webServer.StartProcesses();
                return;
            }
            StartMySQL();
        }

        private void apachenotstarted(Exception e)
        {
            if(this.simpleExceptionHandler != null)
               this.simpleExceptionHandler(e);
        }

        private void apachestarted(int ProcID)
        {
           // wait for cgi and fcgi child processes started
           this.WaitForApacheChild(Constants.PROC_APACHE, ProcID);

        }

        /// <summary>
        /// Polls up to 10 times, one second apart, for the Apache parent plus a child, then checks
        /// once more and throws if still absent. On success it continues with StartMySQL.
        /// </summary>
        private void WaitForApacheChild(string processName, int ProcID)
        {
            for (int i = 0; i < 10; i++)
            {

                if (ProccessHelper.IsChildProcessActiveInMemory(Constants.PROC_APACHE, ProcID))
                {
                    break;
                }
                // wait for now
                Thread.Sleep(1000);
            }
            if (!ProccessHelper.IsChildProcessActiveInMemory(Constants.PROC_APACHE, ProcID))
            {
                throw new Exception("Could not wait for starting of Apache child. Apache parent process id is: " + ProcID);
            }
            ProccessHelper.GetChildProcessFromActiveMemory(Constants.PROC_APACHE, ProcID);
            StartMySQL();

        }

        private void apachestartedresult(string strRes)
        {
            StartMySQL();
        }

        /// <summary>
        /// Looks for a running mysqld that matches the recorded PID in mySQLDataDir, or in the
        /// default pid location when that is null. If none is found, it launches mysqld.exe with
        /// the my.ini under mainconfPath, and mysqlstarted or mysqlnotstarted continues the chain.
        /// Otherwise the chain ends at once.
        /// </summary>
        private void StartMySQL()
        {
            if (!ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, this.mySQLDataDir))
            {
                ProcessStartHelper.DoShellExecuteCommandProcessIDErrorResultHandler(Settings.GetBaseMampPath(), "\\bin\\mysql\\bin\\mysqld.exe", " --defaults-file=\"" + Settings.GetBaseMampPath() + Constants.mainconfPath + "mysql\\my.ini\"", new ServiceHelper.HandleRequestWithProcessID(mysqlstarted), new ServiceHelper.HandleErrorRequest(mysqlnotstarted));
            }
            else
            {
                  // run services to handle vhosts
                if(finishedrequest != null)
                    finishedrequest();
            }
        }

        /// <summary>
        /// Reports only to simpleExceptionHandler, not the static fallback, and finishedrequest is
        /// not invoked on this path.
        /// </summary>
        private void mysqlnotstarted(Exception e)
        {
            if(this.simpleExceptionHandler != null)
               this.simpleExceptionHandler(e);
        }

        private void mysqlstarted(int ProcID)
        {
                 // run services to handle vhosts
            if(finishedrequest != null)
                finishedrequest();
        }
        #endregion

        #region stop
        /// <summary>
        /// Mirrors StartApache: StopMySQL is registered first, so MySQL is stopped only when the
        /// web server invokes that continuation.
        /// </summary>
        void StopApache()
        {
            this.request = new ServiceHelper.HandleRequest(StopMySQL);
            this.webServer.SetNextProgramEntity(this.request);
            webServer.StopProcesses();
        }

        /// <summary>
        /// If an all-users folder was given and a mysqld recorded for it is running, it is shut
        /// down first through mysqladmin with the stored port and password, waiting for the command
        /// to finish. The instance for mySQLDataDir, or the default location, is then stopped with
        /// MySQLStoppped and mysqlnotstopped as callbacks, or the chain skips straight to
        /// MySQLStoppped.
        /// </summary>
        void StopMySQL()
        {
            SimpleLogger.Add2LogDirectly("Stoppping mysql process with mysqladmin.");
            if (this.allUsersDBFolder != null && ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, this.allUsersDBFolder))
            {
                string proparameter = String.Format(" --user=root --password={0} --port={1} shutdown", this.mampProMySQLPassword, this.mampProPort);
                ProcessStartHelper.DoShellExecuteCommandWithResultNonThread(Settings.GetBaseMampPath(), "\\bin\\mysql\\bin\\mysqladmin.exe", proparameter);
            }
            request = new ServiceHelper.HandleRequest(MySQLStoppped);
            if (ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, this.mySQLDataDir))
            {
                // The StopMysqlCommand setting is a format template whose {0} receives mysqlport.
                // For example, "--port={0} shutdown" with 3306 gives " --port=3306 shutdown".
                string parameter = " " + string.Format(Settings.ReadAppSetting("StopMysqlCommand"), mysqlport);

                ProcessStartHelper.DoShellExecuteCommandWithErrorHandler(Settings.GetBaseMampPath(), "\\bin\\mysql\\bin\\mysqladmin.exe", parameter, request, new ServiceHelper.HandleRequest(mysqlnotstopped));
            }
            else
            {
                request();
            }
        }
        private void mysqlnotstopped()
        {
            SimpleLogger.Add2LogDirectly("MySQL did not stop.");
            SimpleLogger.Add2LogDirectly("Please check your configuration and try again..");
            SimpleLogger.Add2LogDirectly("Please also check if you use proper root passowrd if you have changed default.");
            if (finishedrequest != null)
                finishedrequest();
        }

        /// <summary>
        /// mysqladmin returning does not mean mysqld has exited, so the process is polled up to 10
        /// times at one-second intervals. The final check only logs, and finishedrequest fires
        /// either way.
        /// </summary>
        private void MySQLStoppped()
        {
            SimpleLogger.Add2LogDirectly("MySQL stopped. Checking if mysql is still active by name.");

            for (int i = 0; i < 10; i++)
            {

                if (!ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, this.mySQLDataDir))
                {
                    break;
                }
                // wait for now
                Thread.Sleep(1000);
            }
            if (ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, this.mySQLDataDir))
            {
                SimpleLogger.Add2LogDirectly("MySQL did not stopped in requested time. Please try again later..");
            }

            if (finishedrequest != null)
                finishedrequest();
        }
        #endregion

        /// <summary>
        /// Kills every process tree for four configured executable names in turn, on the calling
        /// thread, logging each PID. The current process is not excluded if its name is one of
        /// them.
        /// </summary>
        public static void StopAllMAMPExesBlockUI()
        {
            ICollection<int> pids = ProccessHelper.GetProccessIDsByName(Constants.appName);
            foreach (int pid in pids)
            {
                ProccessHelper.KillProcessAndChildren(pid);
                SimpleLogger.Add2LogDirectly("killing mamp: "+pid);
            }

            ICollection<int> pidsMPro = ProccessHelper.GetProccessIDsByName(Constants.appNamePRO);
            foreach (int pid in pidsMPro)
            {
                ProccessHelper.KillProcessAndChildren(pid);
                SimpleLogger.Add2LogDirectly("killing mampPRO: " + pid);
            }

            ICollection<int> pidsSt = ProccessHelper.GetProccessIDsByName(Constants.appSysTray);
            foreach (int pid in pidsSt)
            {
                ProccessHelper.KillProcessAndChildren(pid);
                SimpleLogger.Add2LogDirectly("killing systray: " + pid);
            }

            ICollection<int> pidsPr = ProccessHelper.GetProccessIDsByName(Constants.appServprocManagment);
            foreach (int pid in pidsPr)
            {
                ProccessHelper.KillProcessAndChildren(pid);
                SimpleLogger.Add2LogDirectly("killing appServprocManagment: " + pid);
            }
        }

        /// <summary>
        /// After the executable sweep, kills the recorded Apache tree and runs mysqladmin shutdown
        /// on mysqlport, waiting for it to finish. It then kills every remaining Apache and MySQL
        /// process by name, so instances without pid files are also ended.
        /// </summary>
        public static void StopAllMAMPFreeProcessesBlockUI(int mysqlport)
        {
            // stop mamp
            StopAllMAMPExesBlockUI();

            // stop systray
            ICollection<int> systraypids = ProccessHelper.GetProccessIDsByName(Constants.appSysTray);
            foreach (int pid in systraypids)
            {
                ProccessHelper.KillProcessAndChildren(pid);
            }

            // With default arguments this requires a running recorded PID of at least 1, so the
            // kill below receives a real PID.
            if (ProccessHelper.IsProcessActiveByName(Constants.PROC_APACHE))
            {
                long pid = ProccessHelper.GetLatestProcessID(Constants.PROC_APACHE);
                ProccessHelper.KillProcessAndChildren((int)pid);
            }

            //kill mysql
            string parameter = String.Format("--user=root --password=root --port={0} shutdown", mysqlport.ToString());
            ProcessStartHelper.DoShellExecuteCommandWithResultNonThread(Settings.GetBaseMampPath(), "\\bin\\mysql\\bin\\mysqladmin.exe", parameter);

            // kill all apaches
            ICollection<int> apachepids = ProccessHelper.GetProccessIDsByName(Constants.PROC_APACHE);
            foreach (Int32 pid in apachepids)
            {
                ProccessHelper.KillProcessAndChildren(pid);
            }
            //MySql
            ICollection<int> mysqlpids = ProccessHelper.GetProccessIDsByName(Constants.PROC_MYSQL);
            foreach (Int32 pid in mysqlpids)
            {
                ProccessHelper.KillProcessAndChildren(pid);
            }
        }

        /// <summary>
        /// Kills only the recorded Apache and MySQL trees, with no mysqladmin shutdown and no sweep
        /// by name. The MySQL PID is read from the default location because no data directory is
        /// passed.
        /// </summary>
        public static void StopAllMAMPFreeProcessesBlockUISimple()
        {

            if (ProccessHelper.IsProcessActiveByName(Constants.PROC_APACHE))
            {
                long pid = ProccessHelper.GetLatestProcessID(Constants.PROC_APACHE);
                ProccessHelper.KillProcessAndChildren((int)pid);
            }

            //kill mysql
            if (ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL))
            {
                long pid = ProccessHelper.GetLatestProcessID(Constants.PROC_MYSQL);
                ProccessHelper.KillProcessAndChildren((int)pid);
            }

        }

   

    }

    /// <summary>
    /// Event data carrying one message string, set through the constructor.
    /// </summary>
    public class ProcessEventArgs : EventArgs
    {
        private string _message;
        public string message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
            }
        }

        public ProcessEventArgs(string msg)
        {
            message = msg;
        }

    }
}

/*
 * Drives the main window that starts, stops and watches a local web server and MySQL. At
 * construction a BackgroundWorker checks the configuration files and rewrites them when paths, the
 * PHP version or folders no longer match the install. It then fills the shared data object, and
 * its completion handler on the UI thread binds that object and may start the servers. Two polling
 * threads refresh the status lights and the start button once a second until closing. Starting
 * goes through a port check and then ProccessStartManager; stopping and closing also use
 * ProccessStartManager, whose callbacks hide the progress image or shut the application down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MAMP.Helpers;
using MAMP.Interfaces;
using MAMP.Model;
using MAMP.Utility;
using AutoMapper;
using Newtonsoft.Json;
using SimpleLogger = MAMP.Utility.SimpleLogger;
using MAMP.Windows;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Diagnostics;
using stopProcessesMAMP;

namespace MAMP
{
    /// <summary>
    /// Interaction logic for ControlPanel.xaml
    /// </summary>
    public partial class ControlPanel : WindowBase
    {
        /// <summary>
        /// Static, so it is shared by every ControlPanel instance. The constructor sets it true,
        /// and CheckMySQLIfFirstStart clears it once it has tried the empty-password login, so that
        /// attempt happens at most once per run.
        /// </summary>
        protected static bool isMySQLFirstStart { get; set; }
        protected static bool ProMAMPStarts { get; set; }
        /// <summary>
        /// Built in InitPHPData from the parser; it supplies the two selectable PHP versions and is
        /// handed to the Preferences window.
        /// </summary>
        private PHPEngine phpEngine { get; set; }



        /// <summary>
        /// True from construction until the first finishedStartRequest, which uses it to open the
        /// start page only after the first completed start in this run.
        /// </summary>
        public bool AppStarted { get; set; }
        /// <summary>
        /// Set true by TerminateActiveServers and set back to false by stoppedAllProcesses and
        /// StartApps.
        /// </summary>
        private bool StoppingProcesses { get; set; }
        /// <summary>
        /// Both polling loops use this as their exit condition; MainWindow_Closing sets it true at
        /// the end of the handler.
        /// </summary>
        private bool IsClosing { get; set; }

        #region Fields

        /// <summary>
        /// Status polling threads created in CheckAndNotifyFromBackground; StopAllStatusThreads
        /// aborts them.
        /// </summary>
        private Thread threadApache;
        private Thread threadMYSQL;

        /// <summary>
        /// Created in StartLoggingEvents after the init worker finishes; its EntryWritten handler
        /// passes selected entries to aw.Add2Log.
        /// </summary>
        private EventLog eventLog { get; set; }

        #endregion

        #region Asynchron - background workers
        /// <summary>
        /// Background worker for reading UI data
        /// </summary>
        private BackgroundWorker workerInitilizeUIData;

        /// <summary>
        /// Reports which of the Windows services named by Constants.apacheservicename and
        /// Constants.mysqlservicename are active; its completion handler turns that result into a
        /// warning box.
        /// </summary>
        private BackgroundWorker workerCheckMAMPPROServices;

        #endregion
        /// <summary>
        /// Main constructor
        /// </summary>
        public ControlPanel()
        {
            // InitializeComponent must run first, so that named elements such as MainMenu and
            // img1Apache exist before any handler or polling thread touches them.
            InitializeComponent();

            // Registering this window as the application's main window means the two subscriptions
            // below attach to this instance.
            Application.Current.MainWindow = this;

            Application.Current.MainWindow.Closing += MainWindow_Closing;
            Application.Current.MainWindow.KeyUp += MainWindow_KeyUp;


            // The run state is reset before any worker or thread starts, so the init worker and
            // the polling loops see consistent flags. setHTDocsAccessRights may be turned off
            // later by the /disableaccessrights argument.
            AppStarted = true;
            isMySQLFirstStart = true;
            StoppingProcesses = false;
            ProMAMPStarts = false;
            setHTDocsAccessRights = true;

            aw.Add2Log("I", "Starting MAMP");
            aw.Add2Log("I", "MAMP Build version: " + FileManager.GetMAMPBuildVersion(Assembly.GetExecutingAssembly()));

            IsClosing = false;

            // The workers must exist before RunWorkerAsync is called. Starting this one here, on
            // the UI thread, makes its RunWorkerCompleted handler run on the UI thread too.
            InitilizeBackgroundWorker();
            workerInitilizeUIData.RunWorkerAsync();

            // The polling threads start at once. Each tick returns early until the worker has set
            // ParserConfiguration, and, for the web server loop, webServer.
            CheckAndNotifyFromBackground();

        }

        private void MainWindow_KeyUp(object sender, KeyEventArgs e)
        {
            // WPF reports Alt, and keys pressed together with Alt, as Key.System. Releasing Alt
            // therefore toggles the main menu between visible and collapsed.
            if (e.Key == Key.System)
            {
                if (MainMenu.Visibility == Visibility.Collapsed)
                {
                    MainMenu.Visibility = Visibility.Visible;
                }
                else
                {
                    MainMenu.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void InitilizeBackgroundWorker()
        {
            // Wires the DoWork and completion handlers of both workers; the caller decides when
            // each worker runs.
            this.workerInitilizeUIData = new BackgroundWorker();

            this.workerInitilizeUIData.DoWork += workerInitilizeUIData_DoWork;
            this.workerInitilizeUIData.RunWorkerCompleted += workerInitilizeUIData_RunWorkerCompleted;


            this.workerCheckMAMPPROServices = new BackgroundWorker();
            this.workerCheckMAMPPROServices.DoWork += this.workerCheckMAMPProServices_DoWork;
            this.workerCheckMAMPPROServices.RunWorkerCompleted += this.workerCheckMAMPProServices_RunWorkerCompleted;

        }

        #region DoWork
        private void workerInitilizeUIData_DoWork(Object sender, DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread. Any exception thrown here ends the work and arrives as
            // e.Error in workerInitilizeUIData_RunWorkerCompleted. That includes exceptions
            // rethrown by CheckIfConfFilesAreValid and those thrown by InitUISettings.
            string infostr = SytemInformation.SysInfo();

            // Each line of the system information text is passed to aw.Add2Log as a separate
            // entry.
            foreach (string info in infostr.Split('\n'))
            {
                aw.Add2Log("I", info);
            }

            {
                string[] args = Environment.GetCommandLineArgs();

                foreach (string s in args)
                {
                    // The argument is lowercased before comparison, so /DisableAccessRights and
                    // other casings also match. The flag only limits what CheckAndSetACL does when
                    // permissions are set later.
                    if (s.ToLower() == "/disableaccessrights")
                        setHTDocsAccessRights = false;
                }

                // ParserConfiguration is the shared parser used later by StartApps,
                // ChangeStartButton and the polling threads. Once it is non-null, the polling
                // ticks stop returning early.
                ParserConfiguration = new Parser(Settings.GetBaseMampPath() + Constants.apacheconfpath, Settings.GetBaseMampPath() + Constants.mysqlconfpath);

                // Order matters here. The configuration is checked, and possibly rewritten, before
                // InitilizeDataOnStart reads ports, the document root and PHP settings from it.
                CheckIfConfFilesAreValid();
                InitilizeDataOnStart();

                // Permissions are changed only when the UpdateAccessRights app setting is true;
                // InitUISettings has just loaded that setting into data.
                if (data.UpdateAccessRights)
                {
                    SetWorkingFoldersPermissions();
                }

                
            }
        }

        #endregion

        #region setting acess rights

        /// <summary>
        /// Checks the access rights on the base folder for the current Windows user and changes
        /// them only when the check fails. setHTDocsAccessRights is passed through, so the
        /// command-line flag changes what CheckAndSetACL does. A failed change reports the folder
        /// name from the result but does not stop start-up.
        /// </summary>
        private void SetWorkingFoldersPermissions()
        {
            WindowsIdentity user = WindowsIdentity.GetCurrent();

            aw.Add2Log("I", "Checking file access rights:" + user.Name);

            var fsa = new FileSystemAccessRights(Settings.GetBaseMampPath(), user.Name);

            if (fsa.CheckFileSystemRights() == false)
            {
                aw.Add2Log("I", "MAMP detected that it needs to set file access rights for at least one file.");

                FileSystemAccessRightsData fsaData = fsa.CheckAndSetACL(aw, setHTDocsAccessRights);

                if (fsaData.IsSuccess == false)
                {
                    aw.Add2Log("E", "Could not set access rights on folder: " + fsaData.name);
                }
            }
        }

        #endregion
        #region parse existing or create new


        /// <summary>
        /// Checks the configuration files against the install before any UI data is read. If
        /// creating missing PHP configuration fails, it shows an error box and rethrows, so the
        /// worker fails and the servers are not started. Drift found by IsAnySystemStateChanged, or
        /// a newly created php.ini, triggers a full path rewrite. On systems older than Vista, a
        /// PHP version other than min or max is also forced to the max version.
        /// </summary>
        private void CheckIfConfFilesAreValid()
        {
            //do parse and check configuration
            aw.Add2Log("I", "Checking configuration files variables.");

            SimpleLogger.Add2LogDirectly("mampPath: " + Settings.GetBaseMampPath());
            aw.Add2Log("I", "Base MAMP path is: " + Settings.GetBaseMampPath());

            Parser parse = new Parser(Settings.GetBaseMampPath() + Constants.apacheconfpath,
                                        Settings.GetBaseMampPath() + Constants.mysqlconfpath);

            bool phpSettingResaveRequired = false;

            try
            {
                // A true result means a php.ini had to be created. That forces the full
                // ReconfigureConfPaths below even when nothing else changed.
                if (parse.ConfirmPHPDirectoriesAndConfigurationsExist())
                {
                    phpSettingResaveRequired = true;

                    aw.Add2Log("I", "For php version there is missing php.ini configuration. Now system needs to reconfigure itself.");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("MAMP could not create configuration files for PHP version. Please check your configuration permissions and write rights and try again. MAMP will exit now.", "Saving configuration", MessageBoxButton.OK, MessageBoxImage.Error);
                aw.Add2Log("E", "MAMP could not create configuration files for PHP version. Please check your configuration permissions and write rights and try again. MAMP will exit now.");
                if (ex.Message != null)
                {
                    aw.Add2Log("E", ex.Message);
                }

                if (ex.InnerException != null)
                {
                    aw.Add2Log("E", ex.InnerException.Message);
                }

                // Rethrowing ends the worker's DoWork, so workerInitilizeUIData_RunWorkerCompleted
                // receives the exception and skips CheckAndStartApps.
                throw ex;
            }



            // Either condition leads to one full rewrite of the configuration paths under the
            // current base path.
            if (IsAnySystemStateChanged(parse) || phpSettingResaveRequired)
            {
                aw.Add2Log("I", "System state changed. MAMP needs to reconfigure.");

                ReconfigureConfPaths(false);
            }

            var osinfo =  SytemInformation.GetOSDetails();

            // The pre-Vista branch accepts only the configured min or max PHP version. Any other
            // value goes through ReconfigurePhpVersion, which writes the max version.
            if (osinfo.VistaOrNewer == false)
            {

                aw.Add2Log("I", "This is old Win 5.x system");
                aw.Add2Log("I", "PHP version set in configuration: " + parse.GetPHPversion());
                aw.Add2Log("I", "PHP min version: " + parse.GetPhpMin());
                aw.Add2Log("I", "PHP max version: " + parse.GetPhpMax());


                if (parse.GetPHPversion() == parse.GetPhpMin() || 
                    parse.GetPHPversion() == parse.GetPhpMax())
                {
                    aw.Add2Log("I", "Current php version is valid for system: " + parse.GetPHPversion());
                }
                else
                {
                    aw.Add2Log("I", "Current php version is not compatible with Win 5.x version.Reconfiguring paths.");
                    ReconfigurePhpVersion();
                }
            }
            
        }

        /// <summary>
        /// Check if conf files are changed from MAMP to reconfigure
        /// Check if root folder for MAMP is changed and reconfigure
        /// Check is current PHP version active on system
        /// </summary>
        /// <param name="parse"></param>
        /// <returns></returns>
        private bool IsAnySystemStateChanged(Parser parse)
        {
            //first check server root is the same as MAMP folder, php version is set
            string serverroot = parse.GetServerRootFromConf();

            aw.Add2Log("I", "Server root is: '" + serverroot + "'");

            // The checks run in this order, and the first mismatch returns true: server root
            // outside the base path, configured PHP version missing, document root missing, Nginx
            // pid file outside the base path, any Nginx alias root outside the base path, and a
            // PHP version that is neither min nor max. Prefix tests uppercase both sides, so
            // casing is ignored. With base path C:\Tools\Stack\, the server root
            // c:\tools\stack\bin\apache matches, while D:\old\bin\apache returns true.
            if (!serverroot.ToUpper().StartsWith(Settings.GetBaseMampPath().ToUpper()))
            {
                SimpleLogger.Add2LogDirectly("Reconfiguring paths as serverroot is: " + serverroot);
                aw.Add2Log("I", "Reconfiguring paths as serverroot is: " + serverroot);
                return true;
            }


            SimpleLogger.Add2LogDirectly("Checking if current php version is valid.");
            aw.Add2Log("I", "Checking if current php version is valid.");

            if (!parse.DoesPHPVersionSetInConfigExists())
            {
                SimpleLogger.Add2LogDirectly("Current PHP Version does not exist: " + parse.GetPHPversion());
                aw.Add2Log("I", "Current PHP Version does not exist: " + parse.GetPHPversion());
                return true;
            }

            // Only existence is tested for the document root, not whether it lies under the base
            // path.
            string docroot = parse.getDocumentRootFromConf();

            aw.Add2Log("I", "Document root is: '" + docroot + "'");

            if (!FileManager.DirectoryExists(docroot))
            {
                SimpleLogger.Add2LogDirectly("Reconfiguring paths as documentroot does not exist: " + docroot);
                aw.Add2Log("I", "Reconfiguring paths as documentroot does not exist: " + docroot);
                return true;
            }

            string pidpath = parse.getNginxPIDPath();
            pidpath = FileManager.ChangeSlashToBackSlash(pidpath);

            //Must remove 'pid' from location
            pidpath = pidpath.Replace("pid ", string.Empty);
            // TrimStart and TrimEnd with an empty char array remove white space. A value ' pid X '
            // becomes ' X ' after the Replace above, and then 'X'.
            pidpath = pidpath.TrimStart(new char[] { });
            pidpath = pidpath.TrimEnd(new char[] { });

            aw.Add2Log("I", "Nginx pidfile location: '" + pidpath + "'");

            if (!pidpath.ToUpper().StartsWith(Settings.GetBaseMampPath().ToUpper()))
            {
                SimpleLogger.Add2LogDirectly("Reconfiguring paths as nginx pidfile is: " + pidpath);
                aw.Add2Log("I", "Reconfiguring paths as nginx pidfile is: " + pidpath);
                return true;
            }

            // Every Nginx alias document root must start with the base path; the first one that
            // does not returns true. An empty collection passes this check.
            ICollection<string> docroots = parse.getNginxAliasDocRoots();

            foreach (string root in docroots)
            {
                if (!root.ToUpper().StartsWith(Settings.GetBaseMampPath().ToUpper()))
                {
                    SimpleLogger.Add2LogDirectly("Reconfiguring nginx webapp paths: " + root);
                    aw.Add2Log("I", "Reconfiguring nginx webapp paths: " + root);
                    return true;
                }

            }

            SimpleLogger.Add2LogDirectly("Now checking if current PHP Version is max or min php version:" + parse.GetPHPversion());
            aw.Add2Log("I", "Now checking if current PHP Version is max or min php version:" + parse.GetPHPversion());

            SimpleLogger.Add2LogDirectly("PHP Min Version is:" + parse.GetPhpMin());
            aw.Add2Log("I", "PHP Min Version is:" + parse.GetPhpMin());
            SimpleLogger.Add2LogDirectly("PHP Max Version is:" + parse.GetPhpMax());
            aw.Add2Log("I", "PHP Max Version is:" + parse.GetPhpMax());

            // The version must equal the min or the max exactly. With min A and max B, a
            // configured version C returns true here even though the existence check above passed.
            if (parse.GetPHPversion() != parse.GetPhpMin() && parse.GetPHPversion() != parse.GetPhpMax())
            {
                SimpleLogger.Add2LogDirectly("Need reconfiguration as current PHP Version is not Min or Max.");
                aw.Add2Log("I", "Need reconfiguration as current PHP Version is not Min or Max.");
                return true;
            }

            return false;
        }

        private void SaveConfFromTemplate()
        {
        }


        #endregion

        #region init data
        /// <summary>
        /// Runs on the worker thread, so nothing reached from here may touch UI elements directly.
        /// </summary>
        private void InitilizeDataOnStart()
        {
            InitUISettings();
        }



        #endregion


        #region DoWork completed
        /// <summary>
        /// Runs on the UI thread after DoWork ends. On error the servers are not started and
        /// DataContext is never set. The Preferences button, the event-log subscription and the
        /// runtime check below still run in both cases.
        /// </summary>
        private void workerInitilizeUIData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                aw.Add2Log("E", "Exception in initilizing UI interface data.");

                if (e.Error.Message != null)
                {
                    aw.Add2Log("E", e.Error.Message);
                }

                if (e.Error.InnerException != null)
                {
                    aw.Add2Log("E", e.Error.InnerException.ToString());
                }

                MessageBox.Show("MAMP has detected errors in configuration files. Please check logs for more details.", "Configuration", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                // if start when started is set , app should start
                CheckAndStartApps();
            }

            aw.Add2Log("I", "Finished initilizing UI interface data.");

            // Enabled here whether or not initialisation succeeded.
            btnPreferences.IsEnabled = true;

            aw.Add2Log("I", "Enabled Preferences button.");

            try
            {
                aw.Add2Log("I", "Trying to start logging events for Windows events generated by MAMP PRO servers.");
                // A failure to subscribe to the Windows Application log is caught, so it cannot
                // stop the rest of start-up.
                StartLoggingEvents();
            }
            catch (Exception ex)
            {
                aw.Add2Log("E", "Failed to start logging for events from Windows Events log.");
            }

            // Started last. The check itself runs on a separate task and reports back on the UI
            // thread.
            CheckVisualCPPRuntimes();

            aw.Add2Log("I", "Finished main app initialization.");

        }
        /// <summary>
        /// Starts the servers after initialisation and, through the delegate given to Preferences,
        /// after a settings change. It stores the three handlers that StartApps and CheckAllPorts
        /// rely on, so StartApps needs this method to have run once. restartAnyway is forwarded to
        /// PostDataContextInit and starts the servers even when StartWhenMAMPStart is false.
        /// </summary>
        private void CheckAndStartApps(bool restartAnyway = false)
        {
            aw.Add2Log("I", "Checking ports.");

            portCheckOKHandler = PortChecksOK;
            portCheckFailedHandler = PortChecksFailed;
            startFailed = HideLoadingIndicatorUI;

            try
            {
                if (Settings.IsProVersion())
                {
                    aw.Add2Log("I", "MAMP PRO also used on this computer.");
                }  
            }
            catch (Exception ex)
            {
                aw.Add2Log("E", "Problem with openening registry key.");
                aw.Add2Log("E", ex.Message);
            }


            aw.Add2Log("I", "Start when MAMP start check.");
            aw.Add2Log("I", "Set data to data context.");

            // Binding and the possible start go through the dispatcher. When the caller is already
            // on the UI thread, Invoke runs the delegate at once.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                this.DataContext = data;

                PostDataContextInit(restartAnyway);
            }));

        }

        /// <summary>
        /// Decides whether to start. StartWhenMAMPStart wins, then startservers; otherwise only the
        /// progress image is hidden. The registry values are written in every case, including when
        /// data is null.
        /// </summary>
        private void PostDataContextInit(bool startservers = false)
        {
            if (data == null)
            {
                aw.Add2Log("E", "Data should not be null.");
            }
            else if (data.StartWhenMAMPStart == true)
            {
                aw.Add2Log("I", "ShowLoadingIndicatorUI");
                //show loading wheel
                ShowLoadingIndicatorUI();

                aw.Add2Log("I", "Starting MAMP server processes.");
                StartApps();
            }
            else if (startservers == true)
            {
                aw.Add2Log("I", "ShowLoadingIndicatorUI");
                //show loading wheel
                ShowLoadingIndicatorUI();

                aw.Add2Log("I", "Starting MAMP server processes as befre were started.");
                StartApps();
            }
            else
            {
                HideLoadingIndicatorUI();
            }

            aw.Add2Log("I", "Init registry.");

            InitRegistry();

            aw.Add2Log("I", "Finished Init registry.");
        }
        #endregion

        #region control panel
        /// <summary>
        /// Initilize UI data from configuration.
        /// </summary>
        private void InitUISettings()
        {
            aw.Add2Log("I", "Initilizing UI Settings from conf files.");

            // data persists across calls. It is created only the first time, and later calls
            // overwrite its fields in place.
            if (data == null)
            {
                data = new MAMPSettings();
            }

            Parser myparser = new Parser(Settings.GetBaseMampPath() + Constants.apacheconfpath, Settings.GetBaseMampPath() + Constants.mysqlconfpath);

            if (myparser == null)
            {
                aw.Add2Log("E", "General Exception! Parse object is null for MAMP Servers!");
            }

            string docroot = myparser.getDocumentRootFromConf();

            // TryParse overwrites the initial 80, with 0 on failure, but a failure throws here
            // anyway, so the worker fails instead of binding a wrong port. For example, the text
            // '8888' parses, while an empty string or '88a8' throws.
            int apacheport = 80;

            if (Int32.TryParse(myparser.getApachePortFromConf(), out apacheport))
            {
                aw.Add2Log("I", "Apache port for MAMP:" + apacheport.ToString());
            }
            else
            {
                aw.Add2Log("E", "There was an error in parsing configuration files for Apache: " + myparser.getApachePortFromConf());
                throw new Exception("There was an error in parsing configuration files for Apache: " + myparser.getApachePortFromConf());
            }

            // Same rule as the Apache port: a MySQL port that cannot be parsed aborts
            // initialisation through the thrown exception.
            int mysqlport = 3306;

            if (Int32.TryParse(myparser.GetMySQLPortFromConf(), out mysqlport))
            {
                aw.Add2Log("I", "MySQL port for MAMP:" + mysqlport.ToString());
            }
            else
            {
                aw.Add2Log("E", "There was an error in parsing configuration files for MySQL: " + myparser.GetMySQLPortFromConf());
                throw new Exception("There was an error in parsing configuration files for MySQL: " + myparser.GetMySQLPortFromConf());
            }

            //NGINX support
            int nginxport = 80;

            // Unlike the Apache and MySQL ports, an Nginx port that cannot be read is only logged.
            // nginxport then keeps 80 and start-up continues.
            try
            {
                nginxport = myparser.getNginxListenPort();
                aw.Add2Log("I", "Nginx port for MAMP from configuration file:" + nginxport.ToString());
            }
            catch (Exception ex)
            {
                aw.Add2Log("E", "There was an error in parsing configuration files for Nginx!");

                StringBuilder sb = new StringBuilder();

                ICollection<string> all = FileManager.GetAllMessagesFromExceptionAndInnerException(ex);

                foreach (string st in all)
                {
                    sb.AppendLine(st);
                }

                aw.Add2Log("E", sb.ToString());
            }

            myparser.GetPHPIniDirFromConf();
            myparser.GetCacheversion();

            //setting datacontext for ui
            data.apacheport = apacheport;
            data.mysqlport = mysqlport;
            data.nginxport = nginxport;


            //data
            data.StartWhenMAMPStart = Convert.ToBoolean(Settings.ReadAppSetting("StartWhenMAMPStart"));
            // Convert.ToBoolean returns false for a null setting. It throws FormatException for
            // any text other than true or false (in any casing), which would fail the worker.
            data.StopWhenMAMPStop = Convert.ToBoolean(Settings.ReadAppSetting("StopWhenMAMPStop"));
            data.OpenStartPageOnMAMPStart = Convert.ToBoolean(Settings.ReadAppSetting("OpenStartPageOnMAMPStart"));
            data.CheckForMAMPPro = Convert.ToBoolean(Settings.ReadAppSetting("CheckForMAMPPro"));
            data.StartPageForMAMP = Settings.ReadAppSetting("StartPageForMAMP");
            data.WebServer = Settings.ReadAppSetting("WebServer");
            data.UpdateAccessRights = Convert.ToBoolean(Settings.ReadAppSetting("UpdateAccessRights"));
            // The file version stored in data comes from the executing assembly. It is separate
            // from the build version logged in the constructor.
            data.appversion = FileManager.GetMAMPFileVersion(Assembly.GetExecutingAssembly());

            //init
            data.PHPData = null;

            // PHPData is cleared first, so InitPHPData always builds a fresh list.
            InitPHPData(myparser);

            // The web server is chosen from the WebServer setting. A null result aborts
            // initialisation, because the start, stop and status code call methods on webServer.
            webServer = ChooseWebServer(data.WebServer, myparser);

            if (webServer == null)
            {
                aw.Add2Log("E", "General Exception! WebServer is null.");
                aw.Add2Log("E", "WebServer is:" + data.WebServer);
                throw new Exception("General Exception! WebServer is null.");
            }

            aw.Add2Log("I", "webServer port is: " + webServer.GetPort().ToString());

            data.DocumentRoot = docroot;

            //reset mamp settings from preferences
            //this methods should be called after data is set
            WindowBase.handleMAMPSettings = ReInitMAMPDataSettings;

            aw.Add2Log("I", "Doc root:" + docroot);
            aw.Add2Log("I", "Apache port:" + apacheport.ToString());
            aw.Add2Log("I", "Mysql port is:" + mysqlport.ToString());

            aw.Add2Log("I", "Finished Initilizing UI Settings.");
        }

        /// <summary>
        /// Fills the PHP choices with exactly two entries, min at index 0 and max at index 1. Index
        /// 0 is selected only when the min name equals the configured version. Any other value,
        /// including one that matches neither, selects the max.
        /// </summary>
        private void InitPHPData(Parser parser)
        {
            phpEngine = new PHPEngine(parser);

            data.PHPData = new System.Collections.ObjectModel.ObservableCollection<PHPVersionMAMP>();
            data.PHPData.Add(phpEngine.minphp);
            data.PHPData.Add(phpEngine.maxphp);

            string cache = parser.GetCacheName();

            if (data.PHPData[0].name == parser.GetPHPversion())
            {
                data.PHPVersionID = 0;
            }
            else
            {
                data.PHPVersionID = 1;
            }

            //initilize cache values
            data.PHPCacheID = 0;
            int count = 0;

            // The chosen cache index is the last entry whose lowercased name equals the configured
            // cache name, or 0 when none matches. For CacheUnit names None, APC and OPcache and a
            // cache name 'opcache', the loop ends with PHPCacheID 2. A cache name 'OPcache'
            // matches nothing, because only the item name is lowercased.
            foreach (var item in data.PHPData[data.PHPVersionID].CacheUnit)
            {
                if (item.name.ToLower() == cache)
                {
                    data.PHPCacheID = count;
                }

                count++;
            }
        }

        #endregion


        #region UI interface methods
        /// <summary>
        /// Both indicator helpers marshal onto the UI thread with a synchronous Invoke, so workers,
        /// tasks and manager callbacks can call them. Any exception from setting Visibility is
        /// swallowed.
        /// </summary>
        private void ShowLoadingIndicatorUI()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    imgProgessStartStop.Visibility = System.Windows.Visibility.Visible;
                }
                catch (Exception ex)
                {
                }
            }));
        }
        /// <summary>
        /// Counterpart of ShowLoadingIndicatorUI. It serves as the startFailed handler and is
        /// called by the finish and failure callbacks.
        /// </summary>
        private void HideLoadingIndicatorUI()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    imgProgessStartStop.Visibility = System.Windows.Visibility.Collapsed;
                }
                catch (Exception ex) 
                {
                }
            }));
        }
        #endregion

        #region network operations

        /// <summary>
        /// Installed as portCheckFailedHandler. The MAMP_PortUsed format names the blocking
        /// application twice in upper case. The indicator is then hidden and finishedrequest, if
        /// set, is called, all on the UI thread.
        /// </summary>
        private void PortChecksFailed(string app, int port)
        {
            aw.Add2Log("E", "Port is already used! Blocked app is: " + app + " and port: " + port.ToString());

            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                MessageBox.Show(string.Format(MAMP.Properties.Resources.MAMP_PortUsed, app.ToUpper(), port.ToString(), app.ToUpper()), MAMP.Properties.Resources.MAMP_PortUsed_Caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);

                HideLoadingIndicatorUI();

                if (finishedrequest != null)
                {
                    finishedrequest();
                }
            }));


        }

        #endregion

        #region services and app startup

        /// <summary>
        /// Writes two values under Settings.GetRegistryPathForMamp: registryIsFree set to the
        /// string 1, and the current base path. It runs at the end of every PostDataContextInit, so
        /// a moved install updates the stored path.
        /// </summary>
        private void InitRegistry()
        {
            //reinit registry on start
            //currently registry holds if mamp is started and its root path
            Settings.SetRegistryKey(Settings.GetRegistryPathForMamp(), Constants.registryIsFree, "1");
            Settings.SetRegistryKey(Settings.GetRegistryPathForMamp(), Constants.registryMAMPPathKey, Settings.GetBaseMampPath());
        }

        /// <summary>
        /// Start/stop toggle. The button is first disabled with state 2, which has no exit
        /// condition in ChangeStartButtonEnabledState, so that poll re-enables it only after its
        /// 10-second wait. StartApps and TerminateActiveServers then start their own polls with
        /// states 0 and 1. Starting happens only when both servers are stopped; if even one runs,
        /// it stops.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

                ChangeStartButtonEnabledState(2);


                // With no web server the click only shows the warning. The button is enabled again
                // after the state-2 wait of about 10 seconds.
                if (webServer == null)
                {
                    aw.Add2Log("E", "General exception, WebServer is null! Probably configuration is not valid?");

                    MessageBox.Show("MAMP could not start servers as configuration is not valid. Please check logs for more details and after editing configuration restart MAMP.",
                                    "Server start",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Warning);
                    return;
                }

                // MySQL counts as running here only when a MySQL process matches the data folder
                // from ParserConfiguration.
                if (webServer.IsRunning() == false && ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, ParserConfiguration.GetMySQLDataDirFromConf()) == false)
                {
                    StartApps();
                }
                else
                {
                    TerminateActiveServers();
                }                        
        
        }
        /// <summary>
        /// Stops through a ProccessStartManager built from the current MySQL port, the configured
        /// data folder, and the port and password from GetMAMPPROProcessMySQLPassword.
        /// finishedStopRequest and stoppedAllProcesses both hide the indicator; only the latter
        /// clears StoppingProcesses.
        /// </summary>
        private void TerminateActiveServers()
        {
            ShowLoadingIndicatorUI();

            StoppingProcesses = true;
            ChangeStartButtonEnabledState(1);

            MAMPPROProcessData mampproProcessData = GetMAMPPROProcessMySQLPassword();

            ProccessStartManager manager = new ProccessStartManager(finishedStopRequest, data.mysqlport, ParserConfiguration.GetMySQLDataDirFromConf(), mampproProcessData.port, mampproProcessData.mysqlpass, Settings.GetAllUsersDBFolder());

            manager.StopProcesses(stoppedAllProcesses, webServer);
        }

        private void finishedStopRequest()
        {
            HideLoadingIndicatorUI();
        }

        private void stoppedAllProcesses()
        {
            aw.Add2Log("I", "Stopped all processes is called.");
            HideLoadingIndicatorUI();
            StoppingProcesses = false;
        }

        #endregion

        #region Stopping apps

        /// <summary>
        /// Must run on the UI thread. Only the Apache and MySQL process names change anything; any
        /// other app value is ignored. The MySQL check, repair and upgrade menu items are enabled
        /// exactly while the MySQL light is green. A new BitmapImage is created on every call, and
        /// the polling threads make those calls every second.
        /// </summary>
        private void SwitchStatusLights(string app, bool activity)
        {
            if (activity == true)
            {
                if (app == Constants.PROC_APACHE)
                {
                    BitmapImage img = new BitmapImage(new Uri(@"/MAMP;component/Media/light_green.png", UriKind.Relative));
                    img1Apache.Source = img;
                }
                else if (app == Constants.PROC_MYSQL)
                {
                    BitmapImage img = new BitmapImage(new Uri(@"/MAMP;component/Media/light_green.png", UriKind.Relative));
                    img1MySQL.Source = img;

                    Menu_MySQLCheck.IsEnabled = true;
                    Menu_MySQLRepair.IsEnabled = true;
                    Menu_MySQLUpgrade.IsEnabled = true;
                }

            }
            else
            {
                if (app == Constants.PROC_APACHE)
                {
                    BitmapImage img = new BitmapImage(new Uri(@"/MAMP;component/Media/light_gray.png", UriKind.Relative));
                    img1Apache.Source = img;
                }
                else if (app == Constants.PROC_MYSQL)
                {
                    BitmapImage img = new BitmapImage(new Uri(@"/MAMP;component/Media/light_gray.png", UriKind.Relative));
                    img1MySQL.Source = img;

                    Menu_MySQLCheck.IsEnabled = false;
                    Menu_MySQLRepair.IsEnabled = false;
                    Menu_MySQLUpgrade.IsEnabled = false;
                }
            }


        }

        #endregion

        #region mysql first start

        /// <summary>
        /// It checks if mysql server username is emmpty.
        /// If empty , then sets username to admin password
        /// </summary>
        protected void CheckMySQLIfFirstStart()
        {
            // The login is tried with an empty password, so the first-start change can only
            // succeed while the root account has no password.
            string mysqlOldPassword = String.Empty;

            // Called every second from the MySQL polling tick while that process is seen. The flag
            // is cleared only inside the data and port check. While data is null or its port is 0,
            // each tick repeats MySQLUpgradeVersion.
            if (isMySQLFirstStart && ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, ParserConfiguration.GetMySQLDataDirFromConf()))
            {
                // We will check the database version and offer the user to update to MySQL 5.6
                MySQLUpgradeVersion(); //upgrading if needed before login

                if (data != null && data.mysqlport != 0)
                {
                    // A successful empty-password login means the default has not been set yet. In
                    // both branches the flag is cleared, so the check is not repeated.
                    if (TestMySQLConnection(mysqlOldPassword, data.mysqlport))
                    {
                        string newPassword = "root";

                        if (ChangeMySQLPasswordOnServer(mysqlOldPassword, newPassword, data.mysqlport))
                        {
                            aw.Add2Log("I", "First check when MySQL password is updated from empty to default was success.");
                        }
                        else
                        {
                            aw.Add2Log("E", "First check when MySQL password is updated from empty to default was not success.");
                        }

                        isMySQLFirstStart = false;
                    }
                    else
                    {
                        isMySQLFirstStart = false;

                        aw.Add2Log("I", "First check when password is changed from empty to default was not success. Probably empty passowrd is now updated to default or new.");
                    }
                }
            
            }
        }

        /// <summary>
        /// Changing mySQL database password. In this case only
        /// </summary>
        /// <param name="oldpassword"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static bool ChangeMySQLPasswordOnServer(string oldpassword, string password, int mysqlport)
        {
            try
            {
                MySQLDBConnection conn = new MySQLDBConnection("127.0.0.1", "mysql", "root", oldpassword, mysqlport);

                if (conn.Update("UPDATE user SET password=PASSWORD('" + MySql.Data.MySqlClient.MySqlHelper.EscapeString(password ?? string.Empty) + "') WHERE user='root'", true))
                {
                    if (conn.Execute("FLUSH PRIVILEGES;", true))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Message.ToString();
            }

            return false;
        }

        /// <summary>
        /// Testing mysql connections with username and password data from
        /// previous saved settings
        /// </summary>
        /// <returns>Status of the mysql connection</returns>
        public bool TestMySQLConnection(string password)
        {
            // Uses the port held in data. Without data it returns false without trying to connect.
            if (data != null)
            {
                MySQLDBConnection conn = new MySQLDBConnection("localhost", "mysql", "root", password, data.mysqlport);

                if (conn.TestConnection())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For checking port of web server used
        /// </summary>
        /// <param name="password"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool TestMySQLConnection(string password, int mysqlport)
        {
            // Same test as the overload above but with an explicit port, so it works before data
            // exists.
            MySQLDBConnection conn = new MySQLDBConnection("localhost", "mysql", "root", password, mysqlport);

            if (conn.TestConnection())
            {
                return true;
            }

            return false;
        }

        #endregion


        #region test
        protected void TextSetter(TextBlock tb, string text)
        {
            tb.Text = text;
        }

        private bool ScanPort(int port)
        {
            // Reports whether something accepts TCP connections on the given local port. A
            // completed Connect returns true; any exception, such as a refused connection, returns
            // false.
            string Address = "127.0.0.1";

            IPAddress Host = Dns.GetHostAddresses(Address)[0];

            try
            {
                using (Socket Testsock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    Testsock.ReceiveTimeout = 20;
                    //Test if port is open 
                    Testsock.Connect(Host, port);


                    return true;
                }

            }
            catch (SocketException e)
            {

            }
            catch (Exception e)
            {

            }

            return false;
        }

        private void butOpen_Click(object sender, RoutedEventArgs e)
        {

        }

        private void dispatcherOp_Completed(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Runs codeBlock on a task and waits at most timeSpan. On time-out it returns false while
        /// the task keeps running. If the task faults within the limit, Wait throws an
        /// AggregateException and its first inner exception is rethrown. For example, a 2-second
        /// limit on work that takes 5 seconds returns false after about 2 seconds.
        /// </summary>
        public static bool ExecuteWithTimeLimit(TimeSpan timeSpan, Action codeBlock)
        {
            try
            {
                Task task = Task.Factory.StartNew(() => codeBlock());
                task.Wait(timeSpan);
                return task.IsCompleted;
            }
            catch (AggregateException ae)
            {
                throw ae.InnerExceptions[0];
            }
        }
        #endregion


        #region background checking

        #region other properties


        protected static AppSettings appDataSettings;

        protected ICollection<AppPredefinedDefault> appDataPredefinedDefault;
        /// <summary>
        /// Chosen by ChooseWebServer in InitUISettings and again in PortChecksOK. It is null until
        /// the init worker sets it, so the polling ticks test it before use.
        /// </summary>
        protected IWebServer webServer;

        /// <summary>
        /// Set true in the constructor; the /disableaccessrights argument clears it in the init
        /// worker.
        /// </summary>
        private bool setHTDocsAccessRights;

        #endregion

        /// <summary>
        /// Switches start button label and images to the current state of the servers.
        /// </summary>
        private void ChangeStartButton()
        {
            // Called from both polling ticks on the UI thread. It shows Start all only when the
            // web server and the MySQL process on the configured data folder are both stopped, and
            // Stop all otherwise. data.IsRunning follows the same rule.
            if (webServer == null)
            {
                return;
            }

            if (webServer.IsRunning() == false && ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, ParserConfiguration.GetMySQLDataDirFromConf()) == false)
            { 
                lblStart.Content = MAMP.Properties.Resources.ControlPanel_StartAll;

                BitmapImage img = new BitmapImage(new Uri(@"/MAMP;component/Media/startall.png", UriKind.Relative));
                startstop.Source = img;

                BitmapImage img2 = new BitmapImage(new Uri(@"/MAMP;component/Media/webstart-inaktive.png", UriKind.Relative));
                webstart.Source = img2;

                butOpenStartPage.IsEnabled = false;

                if (data != null)
                { 
                    data.IsRunning = false;
                }
            }
            else
            {
                lblStart.Content = MAMP.Properties.Resources.ControlPanel_StopAll;
                BitmapImage img = new BitmapImage(new Uri(@"/MAMP;component/Media/stopall.png", UriKind.Relative));
                startstop.Source = img;


                BitmapImage img2 = new BitmapImage(new Uri(@"/MAMP;component/Media/webstartnew.png", UriKind.Relative));
                webstart.Source = img2;

                butOpenStartPage.IsEnabled = true;

                if (data != null)
                {
                    data.IsRunning = true;
                }
            }
        }

        private void CheckAndNotifyFromBackground()
        {
            // Both loops use a synchronous Dispatcher.Invoke, so each tick waits for the UI thread
            // and then sleeps one second. Neither thread sets IsBackground, so they keep the
            // process alive until IsClosing is true or StopAllStatusThreads aborts them.
            this.threadApache = new Thread(() =>
            {
                while (!IsClosing)
                {
                    img1Apache.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        if (ParserConfiguration == null)
                        {
                            return;
                        }

                        if (webServer == null)
                        {
                            return;
                        }

                        // The label follows the type of the current webServer and is rechecked on
                        // each tick.
                        if (webServer.GetName() == Constants.nginx_app)
                        {
                            lblApacheServer.Content = MAMP.Properties.Resources.ControlPanel_Nginx;
                        }
                        else
                        {
                            lblApacheServer.Content = MAMP.Properties.Resources.ControlPanel_Apache;
                        }

                        // A running Windows service with the Apache service name also lights the
                        // web server lamp, even when webServer itself is stopped.
                        if (webServer.IsRunning() || ServiceHelper.IsServiceActive(Constants.apacheservicename))
                        {
                            SwitchStatusLights(Constants.PROC_APACHE, true);
                        }
                        else
                        {
                            SwitchStatusLights(Constants.PROC_APACHE, false);
                        }

                        ChangeStartButton();
                    }));


                    Thread.Sleep(1000);
                }

            });
            this.threadApache.Start();

            this.threadMYSQL = new Thread(() =>
            {
                while (!IsClosing)
                {
                    img1MySQL.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        if (ParserConfiguration == null)
                        {
                            return;
                        }

                        // MySQL counts as active when its process uses either the all-users DB
                        // folder or the configured data folder, or when the MySQL Windows service
                        // runs. Only then does the first-start password check run.
                        if (ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, MAMP.Utility.Settings.GetAllUsersDBFolder()) || ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, ParserConfiguration.GetMySQLDataDirFromConf()) || ServiceHelper.IsServiceActive(Constants.mysqlservicename))
                        {

                            SwitchStatusLights(Constants.PROC_MYSQL, true);
                          
                            CheckMySQLIfFirstStart();
                        }
                        else
                        {
                            SwitchStatusLights(Constants.PROC_MYSQL, false);
                        }

                        ChangeStartButton();
                    }));


                    Thread.Sleep(1000);
                }

            });
            this.threadMYSQL.Start();
        }

        /// <summary>
        /// Reads a .tmp file in the all-users DB folder, converts it with
        /// Conversions.basicconverttodecMySQL and splits the result on '|'. The first part is the
        /// password and the second the port, so the text must have at least two parts. A port that
        /// does not parse is logged and left unset. An empty file returns the object as newly
        /// constructed.
        /// </summary>
        private MAMPPROProcessData GetMAMPPROProcessMySQLPassword()
        {
            string password = FileManager.LoadTextFromFile(MAMP.Utility.Settings.GetAllUsersDBFolder() + "mydpltdataxcv.tmp");

            MAMPPROProcessData res = new MAMPPROProcessData();

            if (String.IsNullOrEmpty(password) == false)
            {
                string[] all = Conversions.basicconverttodecMySQL(password).Split('|');
                res.mysqlpass = all[0].ToString();

                int port = 0;

                if (Int32.TryParse(all[1].ToString(), out port) == false)
                {
                    aw.Add2Log("E", "Error in parsing port for MAMP PRO MySQL data.");
                }
                else
                {
                    res.port = port;
                }
            }

            return res;
        }
        #endregion

        #region Closing window
        /// <summary>
        /// On closing MAMP , kill all mysqld process from MAMP
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // When either server runs and StopWhenMAMPStop is set, the close is cancelled and the
            // window stays open while ProccessStartManager stops the servers. The manager's
            // callback, StopAllStatusThreads, then shuts the application down. Otherwise the
            // threads are stopped at once. A null webServer, ParserConfiguration or data throws
            // inside the try, and the catch still stops the threads and shuts down.
            try
            {
                if ((webServer.IsRunning() || ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, ParserConfiguration.GetMySQLDataDirFromConf())) && data.StopWhenMAMPStop == true)
                {
                    ShowLoadingIndicatorUI();

                    ProccessStartManager manager = new ProccessStartManager(StopAllStatusThreads, data.mysqlport, ParserConfiguration.GetMySQLDataDirFromConf(), 8889, null, null); 

                    manager.StopProcesses(null,webServer);
                    e.Cancel = true;
                }
                else
                {
                    StopAllStatusThreads();
                }
            }
            catch (Exception ex)
            {
                aw.Add2Log("E", "Error in closing MAMP application.");
                aw.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerExceptionAsString(ex));
                aw.Add2Log("E", "Stopping all threads.");
                StopAllStatusThreads();
            }

            // Set after either path, so the polling loops also end on their own at their next
            // check.
            IsClosing = true;
            aw.Add2Log("F", "Closing MAMP application.");
        }

        /// <summary>
        /// Aborts the two polling threads and the two start threads when they exist, then calls
        /// Application.Current.Shutdown through the dispatcher. Exceptions from Shutdown or from
        /// the Invoke are swallowed, so this works both as a manager callback and from the catch in
        /// MainWindow_Closing.
        /// </summary>
        private void StopAllStatusThreads()
        {
            if (this.threadApache != null)
            {
                this.threadApache.Abort();
            }

            if (this.threadMYSQL != null)
            {
                this.threadMYSQL.Abort();
            }
            
            if (threadApacheStart != null)
            {
                threadApacheStart.Abort();
            }

            if (threadMYSQLStart != null)
            {
                threadMYSQLStart.Abort();
            }

            try
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        Application.Current.Shutdown();
                    }
                    catch (Exception ie)
                    {
                        ie.Message.ToString();
                    }
                }));
            }
            catch (Exception ex)
            {
                ex.Message.ToString();
            }

        }

        #endregion



        #region Buttons
        /// <summary>
        /// Quit button. When StopWhenMAMPStop is set a stop is started, then the application shuts
        /// down straight away without waiting for the stop callbacks.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            if(data.StopWhenMAMPStop == true)
            {
                TerminateActiveServers();
            }

            Application.Current.Shutdown();
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            OpenWebStartPage();
        }

        /// <summary>
        /// Opens the modal Preferences window. isMySQLRunning is true only when both the web server
        /// and the configured MySQL process run. The window receives CheckAndStartApps and
        /// ChangeStartButtonEnabledState as callbacks, and stoppingServers is pointed at
        /// ShowLoadingIndicatorUI.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            bool apacheIsRunning = true;

            if (webServer == null)
            {
                aw.Add2Log("E", "General exception, WebServer is null! Probably configuration is not valid?");

                MessageBox.Show("MAMP could not start servers as configuration is not valid. Please check logs for more details and after editing configuration restart MAMP.",
                                "Server start",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);

                apacheIsRunning = false;
                return;
            }
            apacheIsRunning = webServer.IsRunning();
            
            bool isMySQLRunning = apacheIsRunning && ProccessHelper.IsProcessActiveByName(
                                                        Constants.PROC_MYSQL, 
                                                        false, 
                                                        true, 
                                                        ParserConfiguration.GetMySQLDataDirFromConf()
                                                     );
            
            Preferences prefscontrol = new Preferences(data, 
                                                       phpEngine,
                                                       CheckAndStartApps,
                                                       ChangeStartButtonEnabledState,
                                                       isMySQLRunning, 
                                                       ParserConfiguration);
            prefscontrol.stoppingServers = ShowLoadingIndicatorUI;
            prefscontrol.ShowDialog();
        }

        #endregion


        /// <summary>
        /// Installed as portCheckOKHandler and called either by CheckAllPorts or directly by
        /// StartApps. The web server is chosen again from data.WebServer, so a changed setting
        /// takes effect on this start. finishedStartRequest and ApacheStartException are handed to
        /// the manager as its success and failure callbacks.
        /// </summary>
        protected void PortChecksOK()
        {
            aw.Add2Log("I", "Ports ok.");
            aw.Add2Log("I", "Starting all processes.");

            webServer = ChooseWebServer(data.WebServer, ParserConfiguration);

            if (webServer == null)
            {
                aw.Add2Log("E", "WebServer is null on starting processes!");
            }

            MAMPPROProcessData mampproProcessData = GetMAMPPROProcessMySQLPassword();

            ProccessStartManager manager = new ProccessStartManager(finishedStartRequest, ApacheStartException, ParserConfiguration.GetMySQLDataDirFromConf(), mampproProcessData.port, mampproProcessData.mysqlpass, Settings.GetAllUsersDBFolder());

            manager.StartProcesses(webServer);
        }

        /// <summary>
        /// Opens MySQLTransferDatabasesSimple modally when TryToGetMySQLVersionFromFiles reports
        /// 5.5 or unknown. The version lookup runs a second time when the first result is not 5.5.
        /// </summary>
        private void MySQLUpgradeVersion() 
        {
            if (TryToGetMySQLVersionFromFiles() == MySQLVersion.Version55 || TryToGetMySQLVersionFromFiles() == MySQLVersion.VersionUnknown)
            {
                aw.Add2Log("I", "Database version 5.5 upgrading to 5.6.");

                MySQLTransferDatabasesSimple mysqlTransferDB = new MySQLTransferDatabasesSimple(0, 1, 0, this.data, this.aw, null); /* Convert 5.5 --> 5.6 */
                mysqlTransferDB.ShowDialog();
            }
        }

        /// <summary>
        /// Called by the manager when starting finishes. The start page opens only on the first
        /// completed start of this run, and only when OpenStartPageOnMAMPStart is set. The
        /// indicator is hidden every time.
        /// </summary>
        private void finishedStartRequest()
        {
            aw.Add2Log("I", "Finished starting all processes.");

            if (AppStarted == true)
            {
                AppStarted = false;

                if (data.OpenStartPageOnMAMPStart == true)
                {
                    OpenWebStartPage();
                }
            }

            HideLoadingIndicatorUI();

        }

        private bool IsMySQLMAMPPRORunnig()
        {
            // Returns whether a MySQL process is active for the data folder from
            // ParserConfiguration.
            if ( ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, ParserConfiguration.GetMySQLDataDirFromConf()))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        
        
        /// <summary>
        /// Reads the current MySQL version from the files in the data folder
        /// </summary>
        /// <returns></returns>
        private MySQLVersion TryToGetMySQLVersionFromFiles()
        {
        
            // The data folder value is joined directly with the file name, so it must end with a
            // path separator. mysql_upgrade_info is checked first, then dbversion.txt. As soon as
            // one file exists, its content decides the result, and unreadable content counts as
            // 5.5. VersionUnknown is returned only when neither file exists, and both callers
            // treat that as 5.5 too.
            string path = ParserConfiguration.GetMySQLDataDirFromConf() + "mysql_upgrade_info";
    
            //mysql_upgrade_info
            if(FileManager.FileExists(path))
            {
                if (CheckMySQLVersion(path) == MySQLVersion.Version55)
                {
                    return MySQLVersion.Version55;
                }
                else if (CheckMySQLVersion(path) == MySQLVersion.VersionUnknown)
                {
                    return MySQLVersion.Version55;
                }
                else if (CheckMySQLVersion(path) == MySQLVersion.Version56)
                {
                    return MySQLVersion.Version56;
                }
                else if (CheckMySQLVersion(path) == MySQLVersion.Version57)
                {
                    return MySQLVersion.Version57;
                }
            }

            path = ParserConfiguration.GetMySQLDataDirFromConf() + "dbversion.txt";

            if(FileManager.FileExists(path))
            {
                if (CheckMySQLVersion(path) == MySQLVersion.Version55)
                {
                    return MySQLVersion.Version55;
                }
                else if (CheckMySQLVersion(path) == MySQLVersion.VersionUnknown)
                {
                    return MySQLVersion.Version55;
                }
                else if (CheckMySQLVersion(path) == MySQLVersion.Version56)
                {
                    return MySQLVersion.Version56;
                }
                else if (CheckMySQLVersion(path) == MySQLVersion.Version57)
                {
                    return MySQLVersion.Version57;
                }
            }

            return MySQLVersion.VersionUnknown;
        }



        /// <summary>
        /// Loads the file and maps its text through
        /// MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText. Any result other than 5.5, 5.6 or 5.7
        /// becomes VersionUnknown. The text may be parsed up to three times.
        /// </summary>
        private MySQLVersion CheckMySQLVersion(string path)
        {
            aw.Add2Log("I", "Cheking version with: " + path);
            string content = FileManager.LoadTextFromFile(path);
            aw.Add2Log("I", "Current MySQL version is: " + content);

            if (MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText(content) == MySQLVersion.Version55)
            {
                return MySQLVersion.Version55;
            }else if (MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText(content) == MySQLVersion.Version56)
            {
                return MySQLVersion.Version56;
            }else if (MySQLUpgradeInfo.GetMySQLVersionFromUpgradeText(content) == MySQLVersion.Version57)
            {
                return MySQLVersion.Version57;
            }

            return MySQLVersion.VersionUnknown;
        }

        private void ApacheResultOnStart(string result)
        {

        }

        private void ApacheStartedOk(int ProcID)
        {

        }

        /// <summary>
        /// Failure callback from ProccessStartManager. The first log lines are written on the
        /// calling thread; the message box and hiding the indicator are marshalled onto the UI
        /// thread.
        /// </summary>
        private void ApacheStartException(Exception exc)
        {
            aw.Add2Log("E", "Starting process failed with Exception.");

            if (exc.Message != null)
            {
                aw.Add2Log("E", "Exception message:" + exc.Message);
            }

            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                aw.Add2Log("E", "Error in starting Apache.");
                aw.Add2Log("E", exc.Message);

                MessageBox.Show(exc.Message, MAMP.Properties.Resources.MAMP_ErrorStart, MessageBoxButton.OK, MessageBoxImage.Exclamation);

                HideLoadingIndicatorUI();
            }));
        }

        


        /// <summary>
        /// Builds the start address from localhost, the web server's port and StartPageForMAMP,
        /// adding a leading slash when it is missing. Port 8888 with page 'index.php' gives ':8888'
        /// followed by '/index.php'. Settings.StartPageUpdateUrl may still rewrite the address
        /// before it is opened. Nothing happens while webServer is null.
        /// </summary>
        private void OpenWebStartPage()
        {
            if (webServer == null)
            {
                 return;
            }
            string port = ":" + webServer.GetPort().ToString();
            string phpindex = data.StartPageForMAMP;

            if (!phpindex.StartsWith("/"))
            {
                phpindex = "/" + phpindex;
            }

            string webstartaddress = @"http://localhost" + port + phpindex;

            //check start file targeted from french version or others follow
            webstartaddress = Settings.StartPageUpdateUrl(webstartaddress);

            MAMP.Utility.SimpleLogger.Add2LogDirectly("Opening start address on clicking WebStart: " + webstartaddress); 

            OpenDocumentOnSystem(webstartaddress);
        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            // Errors while opening the page are caught and only logged, so the rest of the handler
            // still runs.
            try
             {      
                OpenDocumentOnSystemWithException("http://www.product-home.example/" + MAMP.Utility.Settings.GetCurrentLanguageCodeGetDefault() + "/");
            }
             catch (Exception ex)
             {
                aw.Add2Log("E", "There was an error opening product-home.example site, maybe browser is not set? ");
             }

            Parser p = new Parser(Settings.GetBaseMampPath() + Constants.apacheconfpath, Settings.GetBaseMampPath() + Constants.mysqlconfpath);
            string parsedValue = p.getNginxAccessLog();
            parsedValue = p.getNginxListenPort().ToString();
            parsedValue = p.getNginxDocumentRoot();
            parsedValue = p.getNginxErrorLog();
            parsedValue = p.getNginxPIDPath();
            parsedValue = p.GetMySQLDataDirFromConf();
            ICollection<string> all = p.getNginxAliasDocRoots();
            ICollection<string> phpwrapers = p.getNginxPHPCGIPaths();
        }

        /// <summary>
        /// Rewrites every configured path under the current base path on demand, the same rewrite
        /// that start-up drift triggers.
        /// </summary>
        private void testbtn_Click_1(object sender, RoutedEventArgs e)
        {
            //must save mamp.conf.json and httpdconf_template.conf and myconf_template.conf
            ReconfigureConfPaths(false);
        }    

        private void DoParsing()
        {
            //init path 
            string mampPath = Settings.GetBaseMampPath();

            Parser myparse = new Parser(mampPath + Constants.apacheconfpath, mampPath + Constants.mysqlconfpath,
            mampPath + "conf\\" + phpEngine.GetVersionName(data.PHPVersionID, data.PHPCacheID) + "\\php.ini" );

            myparse.getDocumentRootFromConf();
            myparse.getApachePortFromConf();

            myparse.GetMySQLPortFromConf();
            myparse.GetServerRootFromConf();
            myparse.GetCustomLogFromConf();
            myparse.GetScriptAliasFromConf();

            myparse.GetPHPversion();

            myparse.GetPHPIniDirFromConf();
            myparse.GetCacheversion();
        }

        private void InitMAMPJsonFileConf()
        {
            string mampconfpath = Settings.GetBaseMampPath() + "bin\\mamp\\mamp.conf.json";

            var filecontent = FileManager.LoadTextFromFile(mampconfpath);

            MAMPConfFile mampconf = JsonConvert.DeserializeObject<MAMPConfFile>(filecontent);

        }

        /// <summary>
        /// From embeded resources reads all text
        /// </summary>
        private string GetResourceText(string resourceName)
        {
            // resourceName must be the full manifest resource name. GetManifestResourceStream
            // returns null for an unknown name, and the StreamReader constructor then throws
            // ArgumentNullException.
            Assembly asm = Assembly.GetExecutingAssembly(); //resourceName  
            using (Stream stream = asm.GetManifestResourceStream(resourceName))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }


        /// <summary>
        /// Used for updates to revert to ini files
        /// </summary>
        /// <param name="IsDynamic"></param>
        private void ReconfigureConfPaths(bool IsDynamic)
        {
            // Rewrites the Apache, PHP, Nginx, MySQL, alias and Python settings under the current
            // base path through one Parser, followed by a single SaveChanges at the end. It runs
            // on the init worker thread and reaches the UI only through the indicator helpers.
            ShowLoadingIndicatorUI();

            //init path 
            string mampPath = Settings.GetBaseMampPath();
            Parser myparse = new Parser(mampPath + Constants.apacheconfpath, mampPath + Constants.mysqlconfpath);

            //apache
            SimpleLogger.Add2LogDirectly("apache section reconfig!");

            // These joins rely on GetBaseMampPath ending with a path separator, since folder names
            // are appended directly.
            myparse.writeDocumentRootToConf(FileManager.ClearExcessBackSlashes(mampPath + "htdocs"));
            myparse.WriteServerRootToConf(FileManager.ClearExcessBackSlashes(mampPath + "\\bin\\apache"));

            // Keeps the configured PHP version when it equals the min or the max, and otherwise
            // writes the max. The configuration then names one of the two versions that
            // InitPHPData offers.
            if (myparse.GetPHPversion() == myparse.GetPhpMin() || myparse.GetPHPversion() == myparse.GetPhpMax())
            {
                myparse.writePHPVersion(myparse.GetPHPversion());
                myparse.writePHPIniDir(myparse.GetPHPversion());
                myparse.writeAdditionalLibrariesToPHP(myparse.GetPHPversion());
            }
            else
            {
                aw.Add2Log("<I>", "Set php version to current php max version:" + myparse.GetPhpMax());

                myparse.writePHPVersion(myparse.GetPhpMax());
                myparse.writePHPIniDir(myparse.GetPhpMax());
                myparse.writeAdditionalLibrariesToPHP(myparse.GetPhpMax());
            }

            myparse.WriteErrorLogPathToConf(FileManager.ClearExcessBackSlashes(mampPath + "\\logs\\apache_error.log"));
            myparse.WriteCustomLogPathToConf(FileManager.ClearExcessBackSlashes(mampPath + "logs\\access.log"));
            
            //php
            SimpleLogger.Add2LogDirectly("PHP section reconfig!");

            myparse.WritePHPErrorLogToConf(FileManager.ClearExcessBackSlashes(mampPath + Constants.mainlogsPath + "php_error.log"));
     
            string phpVersion = myparse.GetPHPversion();

            SimpleLogger.Add2LogDirectly("phpversion from config:" + phpVersion);

            // If the configured PHP version has no folder, the max version is written again. In
            // both branches the extension folder follows the version used, as bin\php\VERSION\ext
            // under the base path, and the session path is set.
            if (!myparse.DoesPHPVersionSetInConfigExists())
            {
                phpVersion = myparse.GetPhpMax();

                SimpleLogger.Add2LogDirectly("phpversion does not exist, using version :" + phpVersion);

                myparse.WritePHPExtensionDirToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin\\php\\" + phpVersion + "\\ext\\"));
                myparse.WritePHPSessionSavePathToConf(mampPath + "bin\\php\\sessions\\");

                myparse.writePHPVersion(phpVersion);
                myparse.writePHPIniDir(phpVersion);
                myparse.writeAdditionalLibrariesToPHP(phpVersion);
            }
            else
            {
                myparse.WritePHPExtensionDirToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin\\php\\" + phpVersion + "\\ext\\"));
                myparse.WritePHPSessionSavePathToConf(mampPath + "bin\\php\\sessions\\");
            }

            //Nginx support
            myparse.writeNginxPIDPath();
            myparse.writeNginxAccessLog();
            myparse.writeNginxErrorLog();
            myparse.writeNginxAliasDocRoots();
            // The Nginx document root is replaced with htdocs under the base path only when the
            // configured root does not exist. An existing root elsewhere is left as it is.
            if (!FileManager.DirectoryExists(FileManager.ChangeSlashToBackSlash(myparse.getNginxDocumentRoot())))
            {
                myparse.writeNginxDocumentRoot(mampPath + "htdocs");
            }



            //mysql
            SimpleLogger.Add2LogDirectly("MySQL section reconfig!");

            myparse.WriteMySQLLogErrorToConf(FileManager.ClearExcessBackSlashes(mampPath + Constants.mainlogsPath + "mysql_error_log.err"));

            myparse.WriteMySQLBaseDirToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin\\mysql\\"));
            myparse.WriteMySQLDataDirToConf(FileManager.ClearExcessBackSlashes(mampPath + "db\\mysql\\"));

            //aliases
            SimpleLogger.Add2LogDirectly("Aliases section reconfig!");
            myparse.WriteMAMPAliasToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin/MAMP/"));



            myparse.WritePHPMyAdminPathToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin/phpMyAdmin/"));
            myparse.WriteSQLiteManagerPathToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin/SQLiteManager/"));
            myparse.WritephpLiteAdminPathToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin/phpLiteAdmin/"));

            SimpleLogger.Add2LogDirectly("phpmyadmin section reconfig!");
            myparse.writePythonHomePath();
            myparse.writePythonLibPath();

            SimpleLogger.Add2LogDirectly("python section reconfig!");

            // The MySQL port read from the configuration is copied into the phpMyAdmin
            // configuration, so both name the same port.
            string port = myparse.GetMySQLPortFromConf();

            if (data == null)
            {
            SimpleLogger.Add2LogDirectly("data is null!!!");
            }
            SimpleLogger.Add2LogDirectly("portmysql!" + port);
            myparse.WritemySQLPortToPhpMyAdminConf(port);

            myparse.SaveChanges();

            HideLoadingIndicatorUI();

        }

        /// <summary>
        /// Configures and saves configuration files for file system paths
        /// </summary>
        private void ReconfigurePhpVersion()
        {
            // Forces the max PHP version and rewrites only the settings that depend on it, then
            // saves once. Those are the ini folder, additional libraries, PHP error log, extension
            // folder and session path, plus the phpMyAdmin MySQL port and the Python paths. It is
            // reached on systems older than Vista, where only the min or max version is accepted.
            ShowLoadingIndicatorUI();

            //init path 
            string mampPath = Settings.GetBaseMampPath();

            Parser myparse = new Parser(mampPath + Constants.apacheconfpath, mampPath + Constants.mysqlconfpath);

            myparse.writePHPVersion(myparse.GetPhpMax());
            myparse.writePHPIniDir(myparse.GetPhpMax());
            myparse.writeAdditionalLibrariesToPHP(myparse.GetPhpMax());

            aw.Add2Log("I", "Saved php max version to config file.");

            myparse.WritePHPErrorLogToConf(FileManager.ClearExcessBackSlashes(mampPath + Constants.mainlogsPath + "phperror.log"));

            string phpVersion = myparse.GetPhpMax();

            myparse.WritePHPExtensionDirToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin\\php\\" + phpVersion + "\\ext\\"));
            myparse.WritePHPSessionSavePathToConf(mampPath + "bin\\php\\sessions\\");

            string port = myparse.GetMySQLPortFromConf();
            myparse.WritemySQLPortToPhpMyAdminConf(port);

            myparse.writePythonHomePath();
            myparse.writePythonLibPath();

            myparse.SaveChanges();

            HideLoadingIndicatorUI();

        }

        /// <summary>
        /// Installed as WindowBase.handleMAMPSettings in InitUISettings. The window's DataContext
        /// keeps the previous object until CheckAndStartApps assigns data to it again.
        /// </summary>
        private void ReInitMAMPDataSettings(MAMPSettings initData)
        {
            // A map of the type to itself (configured once, in WindowBase) makes data a new copy,
            // not the instance the preferences window edits.
            data = Mapper.Map<MAMPSettings, MAMPSettings>(initData);
        }

        /// <summary>
        /// Treats VersionUnknown like 5.5, so a data folder without either version file also asks
        /// for the upgrade.
        /// </summary>
        protected bool CheckIfMySQLIsVersion55()
        {
            if (TryToGetMySQLVersionFromFiles() == MySQLVersion.Version55 || TryToGetMySQLVersionFromFiles() == MySQLVersion.VersionUnknown)
            {
                aw.Add2Log("I", "Database version 5.5 needs upgrading to 5.6.");

                return true;
            }

            return false;
        }

        /// <summary>
        /// Must be called on the UI thread, because the continuation below is scheduled with
        /// TaskScheduler.FromCurrentSynchronizationContext and the upgrade prompt is modal.
        /// Cancelling the prompt hides the indicator and returns before anything starts. Accepting
        /// it first copies the database folder to a backup folder.
        /// </summary>
        protected void StartApps()
        {

            if (CheckIfMySQLIsVersion55())
            {
                #region upgrading

                if (MessageBox.Show("MAMP PRO needs to upgrade existing databases to MySQL 5.6 version. This operation is irreversible. Please backup your existing databases before upgrade. Are you sure you want to start servers and upgrade MySQL databases now?", "Upgrade to MySQL 5.6", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
                {
                    aw.Add2Log("I", "User has cancelled starting servers and upgrading databases now.");
                    HideLoadingIndicatorUI();
                    return;
                }

                aw.Add2Log("I", "User continues with upgrading databases.");

                aw.Add2Log("I", "Backing up existing database.");

                // The copy runs synchronously before starting continues. The target folder name
                // comes from FileManager.GenerateFolderNameForBackupDb.
                string oldDatabaseDir = Settings.GetBaseMampPath() + Constants.mysqlprocesspidpath;
                string backupDBDir = FileManager.GenerateFolderNameForBackupDb();

                FileManager.CopyAllFilesFromSourceToDestination(oldDatabaseDir, backupDBDir, true);

                aw.Add2Log("I", "Backup procedure finished.");

                aw.Add2Log("I", "Backup folder is located in: " + backupDBDir);

                #endregion
            }


            try
            {
                // State 0 keeps the start button disabled until both servers run or about 10
                // seconds have passed.
                ChangeStartButtonEnabledState(0); 

                StoppingProcesses = false; 

                // The port is read now, on the calling thread, and captured for the port check in
                // the continuation.
                int mysqlport = this.data.mysqlport;
                // The parser is rebuilt on a pool thread so the configuration is read afresh. An
                // exception there skips every check below and calls startFailed.
                Task parserTask = Task.Factory.StartNew(() =>
                {
                    //wait until configfile is ok
                    ParserConfiguration = new Parser(Settings.GetBaseMampPath() + Constants.apacheconfpath, Settings.GetBaseMampPath() + Constants.mysqlconfpath); 
                });

                parserTask.ContinueWith(continuation => 
                {
                    if (continuation.Exception == null)
                    {
                        // The checks run in order. An active Windows service for either server
                        // ends the start here. So does a running web server together with MySQL on
                        // the all-users DB folder. A running web server with MySQL on the
                        // configured data folder skips the port check and goes straight to
                        // portCheckOKHandler. Every other case checks the ports first.
                        if (ServiceHelper.IsServiceActive(Constants.apacheservicename) || ServiceHelper.IsServiceActive(Constants.mysqlservicename))
                        {
                            HideLoadingIndicatorUI();
                            return;
                        }


                        if (webServer.IsRunning() && ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, Settings.GetAllUsersDBFolder()))
                        {
                            HideLoadingIndicatorUI();
                            return;
                        }


                        if (webServer.IsRunning() && ProccessHelper.IsProcessActiveByName(Constants.PROC_MYSQL, false, true, ParserConfiguration.GetMySQLDataDirFromConf()))
                        {
                            //apache and mysql are already running from previous time
                            aw.Add2Log("I", "WebServer and mysql are active.");

                            if (portCheckOKHandler != null)
                            {
                                portCheckOKHandler();
                            }
                        }
                        else
                        {
                            //else start processes in case one is not active
                            aw.Add2Log("I", "WebServer or mysql are not active, checking ports.");

                            // A fresh server object is chosen here to supply the web port.
                            // CheckAllPorts receives both stored handlers together with that port
                            // and the captured MySQL port.
                            IWebServer server = ChooseWebServer(this.data.WebServer, this.ParserConfiguration);

                            CheckAllPorts chekall = new CheckAllPorts(portCheckOKHandler,
                                                                       portCheckFailedHandler,
                                                                        server.GetPort(),
                                                                        mysqlport);
                            chekall.StartBasicCheckingPorts();
                        }

                    }
                    else
                    {
                        aw.Add2Log("E", "Exception in start apps.");

                        if (continuation.Exception.Message != null)
                        {
                            aw.Add2Log("E", "Exception on start apps:" + continuation.Exception.Message);
                        }


                        if (startFailed != null)
                        {
                            startFailed();
                        }
                    }

                }, TaskScheduler.FromCurrentSynchronizationContext());
            }
            catch (Exception ex)
            {
                // This catch covers only synchronous failures while scheduling. For example,
                // FromCurrentSynchronizationContext throws when it is called without a
                // synchronization context. Errors inside the tasks reach the continuation instead.
                aw.Add2Log("E", "Exception in start apps.");

                if (ex.Message != null)
                {
                    aw.Add2Log("E", "Exception on start apps:" + ex.Message);
                }


                if (startFailed != null)
                {
                    startFailed();
                }
            }
        }

        private delegate void TextSetterDelegate(TextBlock tb, string text); 
        /// <summary>
        /// Disables the start button at once, then polls every 300 ms on a pool task. State 0 ends
        /// when the web server and MySQL on its port both run, and state 1 ends when both are
        /// stopped. Any other state never ends by itself. The outer task waits 10 seconds and then
        /// cancels the token, so the loop stops at its next check.
        /// </summary>
        private void ChangeStartButtonEnabledState(int type)
        {            
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                lblStartButton.IsEnabled = false;
            }));

            Task.Factory.StartNew(() =>
            {
                //wait 0.3 sec
                CancellationTokenSource tokenSource = new CancellationTokenSource();
                CancellationToken token = tokenSource.Token;

                Task sleepTask = Task.Factory.StartNew(() =>
                {
                    do
                    {
                        if (type == 0)
                        {
                            // In state 0 a null ParserConfiguration ends the poll at once, which
                            // enables the button immediately.
                            if (ParserConfiguration == null)
                            {
                                return;
                            }

                            // For example, if both servers are up 1.1 seconds after a start, the
                            // fifth check at about 1.2 seconds returns, and the button is enabled
                            // then.
                            if (webServer.IsRunning() && ProccessHelper.IsProcessActiveByNameAndPort(Constants.PROC_MYSQL, data.mysqlport, ParserConfiguration.GetMySQLDataDirFromConf()))
                            {
                                return;
                            }
                        }
                        else if (type == 1)
                        {
                            // State 1 is the one TerminateActiveServers uses; it waits until
                            // neither server is running.
                            if (!webServer.IsRunning() && !ProccessHelper.IsProcessActiveByNameAndPort(Constants.PROC_MYSQL, data.mysqlport, ParserConfiguration.GetMySQLDataDirFromConf()))
                            {
                                //This happens after stopping all processes or starting processes
                                //Button should be enabled
                                return;
                            }
                        }

                        Thread.Sleep(300);

                    } while (!token.IsCancellationRequested);
                });

                // This continuation re-enables the button as soon as the poll ends within the
                // wait. Because it takes the token, it is cancelled if the token is cancelled
                // before it runs. The outer continuation below also re-enables the button when the
                // outer task ends, so the button is enabled again after roughly 10 seconds at
                // most.
                sleepTask.ContinueWith(obj =>
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        lblStartButton.IsEnabled = true;
                    }));
                }, token);

                sleepTask.Wait(10000);

                if (!sleepTask.IsCompleted)
                {
                    //most likely will fail as were not able to check conditions
                    tokenSource.Cancel();
                }
            }).ContinueWith(t =>
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    lblStartButton.IsEnabled = true;
                }));
            });


        }


        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ShowAboutWindowTab(object sender, RoutedEventArgs e)
        {
            bool isMySQLRunning = false;

            // Same Preferences dialog as the Preferences button, but isMySQLRunning is always
            // false, and tab index 4 is selected before the dialog is shown.
            Preferences prefscontrol = new Preferences(data, 
                                                       phpEngine,
                                                       CheckAndStartApps,
                                                       ChangeStartButtonEnabledState,
                                                       isMySQLRunning, 
                                                       ParserConfiguration);
            prefscontrol.stoppingServers = ShowLoadingIndicatorUI;
            prefscontrol.tabControl.SelectedIndex = 4;
            prefscontrol.ShowDialog();
        }

        private void Menu_MAMPHelpClick(object sender, RoutedEventArgs e)
        {
            // The help page path joins the base path, the language code and a fixed folder, so the
            // folder for that language must exist under the base path.
            string language = MAMP.Utility.Settings.GetCurrentLanguageCodeOnlyAvailable();
            WebBrowserWindow w = new WebBrowserWindow("MAMP Help", Settings.GetBaseMampPath() + language + "\\MAMP Help\\index.html", 800, 400);
            w.Show();
        }

        private void workerCheckMAMPProServices_DoWork(object sender, DoWorkEventArgs e)
        {
            // Builds a short code from the two service checks: A for the web server service and M
            // for MySQL. Both give AM, and neither gives an empty string.
            string checkservices = String.Empty;

            if (ServiceHelper.IsServiceActive(Constants.apacheservicename))
            {
                checkservices += "A";
            }
            if (ServiceHelper.IsServiceActive(Constants.mysqlservicename))
            {
                checkservices += "M";
            }

            e.Result = checkservices;
        }

        private void workerCheckMAMPProServices_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Maps the code to a readable list for the warning box. An empty or null result is
            // only logged, and the method returns.
            string result = (string)e.Result;

            string servicesactive = string.Empty;

            if (result == String.Empty || result == null)
            {
                aw.Add2Log("I", "MAMP checked MAMPPRO services are not active.");
                return;
            }

            if (result.Contains("A") && result.Contains("M"))
            {
                servicesactive = "Web Server service and MySQL";
            }
            else if(result.Contains("A"))
            {
                servicesactive = "Web Server service";
            }
            else if (result.Contains("M"))
            {
                servicesactive = "MySQL";
            }

            aw.Add2Log("E", "MAMP checked MAMPPRO service are active! Servers: " + servicesactive + " " + result);
            MessageBox.Show("MAMP has detected that MAMPPRO services (" + servicesactive + ") are active. Please exit MAMP and use MAMPPRO to stop services before using MAMP servers.", "MAMPPRO services active", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void StartLoggingEvents()
        {
            // Subscribes to new entries in the Windows log named by
            // Constants.eventLog_Application. EntryWritten fires only while EnableRaisingEvents is
            // true.
            eventLog = new EventLog(Constants.eventLog_Application);

            if (eventLog == null)
            {
                aw.Add2Log("E", "Could not log events.");
                return;
            }

            aw.Add2Log("I", "Started logging events form Windows Application events generated  by MAMP PRO servers.");

            eventLog.EntryWritten += new EntryWrittenEventHandler(OnEntryWritten);
            eventLog.EnableRaisingEvents = true;
        }

        private void OnEntryWritten(object sender, EntryWrittenEventArgs e)
        {
            // Only entries whose lowercased source equals Constants.mysql_app or
            // Constants.eventLog_apacheservice pass, so both constants must be lowercase to match.
            // The handler builds one multi-line text block per entry and touches no UI element.
            if (e != null)
            {
                if (e.Entry.Source.ToLower() == Constants.mysql_app || e.Entry.Source.ToLower() == Constants.eventLog_apacheservice)
                {
                    StringBuilder sb = new StringBuilder();

                    sb.AppendLine(string.Empty);
                    sb.AppendLine("******************New event received******************");
                    sb.AppendLine("Message:" + e.Entry.Message);
                    sb.AppendLine("MachineName:" + e.Entry.MachineName);
                    sb.AppendLine("Source:" + e.Entry.Source);
                    sb.AppendLine("Category:" + e.Entry.Category);
                    sb.AppendLine("EntryType:" + Convert.ToString(e.Entry.EntryType));
                    sb.AppendLine("EventID:" + e.Entry.EventID.ToString());
                    sb.AppendLine("UserName:" + e.Entry.UserName);
                    sb.AppendLine("TimeGenerated:" + e.Entry.TimeGenerated.ToShortTimeString());

                    aw.Add2Log("I", sb.ToString());
                }
            }
        }

        private void MenuItem_Click_MySQLVerify(object sender, RoutedEventArgs e)
        {
            // Each MySQL tool item opens a modal MySQLCheckCommandWindow with its own
            // MySQLToolsCommandEnum value. SwitchStatusLights enables these items only while the
            // MySQL light is green.
            MySQLCheckCommandWindow checkWindow = new MySQLCheckCommandWindow(MySQLToolsCommandEnum.verify);
            checkWindow.ShowDialog();
        }

        private void MenuItem_Click_MySQLRepair(object sender, RoutedEventArgs e)
        {
            MySQLCheckCommandWindow checkWindow = new MySQLCheckCommandWindow(MySQLToolsCommandEnum.repair);
            checkWindow.ShowDialog();
        }

        private void MenuItem_Click_MySQLUpgrade(object sender, RoutedEventArgs e)
        {
            MySQLCheckCommandWindow checkWindow = new MySQLCheckCommandWindow(MySQLToolsCommandEnum.update);
            checkWindow.ShowDialog();
        }

        /// <summary>
        /// Checks Vc runtimes if they are installed.If they are not then exception shoud be written
        /// </summary>
        private void CheckVisualCPPRuntimes()
        {
            // Runs the runtime check on a pool task and handles its result on the UI thread
            // through FromCurrentSynchronizationContext. It must therefore be started from the UI
            // thread, as the worker completion handler does. The 2012 and 2015 runtimes are
            // considered only on Vista or newer.
            aw.Add2Log("I", "Starting checking VC rutime versions."); 

            //Start Task that checks Visual C++ runtimes
            Task checktask = Task<CheckVisualCppRuntimes>.Factory.StartNew(() => 
            {

                OSDetails osdetails = SytemInformation.GetOSDetails();

                CheckVisualCppRuntimes checkvc = new CheckVisualCppRuntimes(Settings.GetBaseMampPath(), osdetails.VistaOrNewer);

                if (checkvc.CheckIfAllRuntimesAreOk())
                {
                    aw.Add2Log("I", "Executed checking VC versions was success.");

                    aw.Add2Log("I", "VC2008 runtime:" + checkvc.IsVC2008.ToString());
                    aw.Add2Log("I", "VC2010 runtime:" + checkvc.IsVC2010.ToString());

                    if (osdetails.VistaOrNewer == true)
                    {
                        aw.Add2Log("I", "VC2012 runtime:" + checkvc.IsVC2012.ToString());
                        aw.Add2Log("I", "VC2015 runtime:" + checkvc.IsVC2015.ToString());
                    }
                }
                else
                {
                    aw.Add2Log("E", "Checking VC versions was not success.");
                }

                return checkvc;

            }).ContinueWith(continuation =>
            {
                //Continue on UI thread with the task result 
                if (continuation.Exception == null)
                {

                    // Exception is checked before Result, because reading Result of a faulted task
                    // would throw.
                    if (continuation.Result != null)
                    {
                        CheckVisualCppRuntimes result = continuation.Result;

                        if (result.IsSuccess == false)
                        {
                            //Write to log
                            aw.Add2Log("E", "VC runtimes tests failed.");
  
                            string message = @"System has detected corrupted VC version:";
                            string message2 = " Please exit application, reinstall VC runtime and run again.";

                            // Each missing runtime shows its own error box, so two missing
                            // runtimes give two boxes in a row.
                            if (result.IsVC2008 == false)
                            {
                                string msgall = message + " VC++ 2008." + message2;
                                System.Windows.MessageBox.Show(msgall, "VC runtime test failed", MessageBoxButton.OK, MessageBoxImage.Error);
                            }

                            if (result.IsVC2010 == false)
                            {
                                string msgall = message + " VC++ 2010." + message2;
                                System.Windows.MessageBox.Show(msgall, "VC runtime test failed", MessageBoxButton.OK, MessageBoxImage.Error);
                            }

                            if (result.IsVistaOrNewer == true)
                            {
                                if (result.IsVC2012 == false)
                                {
                                    string msgall = message + " VC++ 2012." + message2;
                                    System.Windows.MessageBox.Show(msgall, "VC runtime test failed", MessageBoxButton.OK, MessageBoxImage.Error);
                                }

                                if (result.IsVC2015 == false)
                                {
                                    string msgall = message + " VC++ 2015." + message2;
                                    System.Windows.MessageBox.Show(msgall, "VC runtime test failed", MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                            }
                        }
                        else
                        {
                            aw.Add2Log("I", "VC runtimes tests were ok.");
                        }
                        

                    }
                    else
                    {
                        aw.Add2Log("E", "VC runtimes tests produced null as result.");
                    }
                }
                else 
                {
                    aw.Add2Log("E", "VC runtimes tests failed with Exception from main class."); 
                }

            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

    }
}

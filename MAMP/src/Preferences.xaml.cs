/*
 * A WPF preferences window that edits a MAMPSettings object, the same one the caller passes in,
 * which it binds as DataContext and also publishes through the static statData. A copy made at
 * construction lets the window detect edits and restore the previous values on cancel. On save
 * with changed data, it hides itself, parses the Apache and MySQL configs on a background task,
 * and then stops the running processes back on the UI thread. The stop-finished callback,
 * finishedStopRequest, rewrites every configuration file through DoParsingAndSaving, persists the
 * general app settings and calls startAppsReq. Static members let code outside the instance reach
 * the current settings and set the PHP cache selection.
 */
using MAMP.Helpers;
using MAMP.Interfaces;
using MAMP.Model;
using MAMP.Properties;
using MAMP.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Reflection;
using System.Threading;
using stopProcessesMAMP;
using static stopProcessesMAMP.NetworkHelper;
using System.Threading.Tasks;
using AutoMapper;

namespace MAMP
{
    public partial class Preferences : WindowBase        
    {
        #region Data members

        public ModelPHPdata modelPreferences = new ModelPHPdata();

        /// <summary>
        /// Called once at the end of finishedStopRequest, with the running state captured when the
        /// window was constructed.
        /// </summary>
        HandleRequestInBoolOutVoid startAppsReq;
        private PHPEngine phpEngine { get; set; }
        /// <summary>
        /// Copy of the settings taken when the window opens; ApplyChanges and OK_ButtonClicked
        /// compare against it, and CloseWindow hands it back so the caller can revert.
        /// </summary>
        private MAMPSettings dataAtInit { get; set; }

        /// <summary>
        /// Captured only in the constructor, so it does not track servers started or stopped while
        /// the window is open.
        /// </summary>
        private bool areServersRunning { get; set; }
        /// <summary>
        /// Static so code without a reference to this window can read the PHP version and cache IDs
        /// that were active when it opened.
        /// </summary>
        public static int PreviousPHPVersionID { get; set; }
        public static int PreviousPHPCacheID { get; set; }
        public static MAMPSettings statData { get; set; }
        /// <summary>
        /// Static entry point that routes a cache index into SetPHPCacheIdFromConverter on the most
        /// recently constructed window.
        /// </summary>
        public static HandleChangeWithNumberId requestChange;
        #endregion

        #region Constructor & destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Preferences" /> class.
        /// </summary>
        /// <param name="dataContext">The data context.</param>
        /// <param name="phpEngine">The PHP engine.</param>
        /// <param name="startAppsReq">Start application request trough expression delegate.</param>
        /// <param name="enabledStartStopButton">With expression passed function for starting/stopping servers</param>
        /// <param name="isServersRunning">if set to <c>true</c> [is servers running].</param>
        public Preferences(MAMPSettings dataContext, PHPEngine phpEngine, HandleRequestInBoolOutVoid startAppsReq,
            HandleRequestInIntOutVoid enabledStartStopButton, bool isServersRunning,Parser parserConfiguration)
        {
            InitializeComponent();

            this.Closing += new CancelEventHandler(PreferencesWindow_Closing);

            KeyDown += new KeyEventHandler(OnButtonKeyDown);

            this.ParserConfiguration = parserConfiguration;

            // set the data context

            data = dataContext;
            statData = dataContext;

            // settings for the start/stop button
            enabledStartStopButtonHandler = enabledStartStopButton;
            areServersRunning = isServersRunning;

            // The copy is made before the change flags are reset below, so it carries the flag
            // values the caller passed in.
            dataAtInit = AutoMapper.Mapper.Map<MAMPSettings, MAMPSettings>(data);

            DataContext = data;

            this.startAppsReq = startAppsReq;
            this.phpEngine = phpEngine;

            // Assigning here overwrites any delegate left by an earlier Preferences window, so
            // only the newest instance receives cache changes.
            requestChange = new HandleChangeWithNumberId(this.SetPHPCacheIdFromConverter);

            //set values for 
            PreviousPHPVersionID = dataContext.PHPVersionID;
            PreviousPHPCacheID = dataContext.PHPCacheID;

            // Both flags start false so that ApplyBasicChangesNoRestart only acts on edits made in
            // this session.
            data.ModelChanged = false;
            data.BasicSettingsChanged = false;

            ClearDictionary();

            //assign values
            StartWhenMAMPStart.IsChecked = dataContext.StartWhenMAMPStart;
            StopWhenMAMPStop.IsChecked = dataContext.StopWhenMAMPStop;
            SCheckMAMPPROStart.IsChecked = dataContext.CheckForMAMPPro;
            OpenStartPageOnMAMPStart.IsChecked = dataContext.OpenStartPageOnMAMPStart;

            // The port boxes are filled by hand from the model as text.
            this.apacheport.Text = data.apacheport.ToString();
            this.nginxport.Text = data.nginxport.ToString();
            this.mysqlport.Text = data.mysqlport.ToString();

            this.DocumentRoot.Text = data.DocumentRoot;
            // Publishes the current PHP version ID through a static on the base class.
            WindowBase.intPHPVersionSelected = dataContext.PHPVersionID;

            MAMP.Helpers.SytemInformation.GetOSDetails();

            this.buildNumber.Text = FileManager.GetMAMPBuildVersion(Assembly.GetExecutingAssembly());
            
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Handler that sets the state of the start/stop button
        /// </summary>
        private HandleRequestInIntOutVoid enabledStartStopButtonHandler { get; set; }

        #endregion

        /// <summary>
        /// On button key is hit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonKeyDown(object sender, KeyEventArgs e)
        {
            // Escape goes through CloseWindow, so it reverts to the snapshot in the same way as
            // the cancel path.
            if (e.Key == Key.Escape)
            {
                // close the window
                this.CloseWindow(null, null);
            }
        }

        /// <summary>
        /// Handles the window closing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PreferencesWindow_Closing(object sender, CancelEventArgs e)
        {
        }

        #region Methods Private(Tree)

        /// <summary>
        /// Lazy depth-first walk of the visual tree that yields each match before any of its
        /// descendants; a null root yields nothing.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject rootObject) where T : DependencyObject
        {
            if (rootObject != null)
            {
                int length = VisualTreeHelper.GetChildrenCount(rootObject);
                for (int i = 0; i < length; i++)
                {
                    var child = VisualTreeHelper.GetChild(rootObject, i);
                    var typedChild = child as T;
                    if (typedChild != null)
                    {
                        yield return typedChild;
                    }
                    // Recursion runs for every child, matching or not, so matches nested under
                    // non-matching elements are also found.
                    var childOfChild = FindVisualChildren<T>(child);
                    foreach (var el in childOfChild)
                    {
                        yield return el;
                    }
                }
            }
        }

        /// <summary>
        /// Writes only the general options and the web server choice to app settings; ports,
        /// document root and PHP choices are written to the config files by DoParsingAndSaving
        /// instead.
        /// </summary>
        private void SaveAllChanges()
        {
            Settings.SaveAppSetting("StartWhenMAMPStart", Convert.ToString(data.StartWhenMAMPStart));
            Settings.SaveAppSetting("StopWhenMAMPStop", Convert.ToString(data.StopWhenMAMPStop));
            Settings.SaveAppSetting("OpenStartPageOnMAMPStart", Convert.ToString(data.OpenStartPageOnMAMPStart));
            Settings.SaveAppSetting("CheckForMAMPPro", Convert.ToString(data.CheckForMAMPPro));
            Settings.SaveAppSetting("StartPageForMAMP", data.StartPageForMAMP);

            Settings.SaveAppSetting("WebServer", data.WebServer);
        }
        #endregion

        #region OK/Cancel button handlers

        /// <summary>
        /// Handle the Apply Changes button click event.
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">Event data</param>
        private void ApplyChanges(object sender, RoutedEventArgs e)
        {
            // Only a real difference from the snapshot triggers the stop, rewrite and restart
            // sequence; otherwise the window just closes.
            if (data.Equals(dataAtInit) == false)
            {
                aw.Add2Log("I", "Restarting servers in apply changes.");
                // The window is hidden rather than closed so that its instance members stay usable
                // for the asynchronous stop and save sequence below.
                Hide();

                if (enabledStartStopButtonHandler != null)
                {
                    // Passes 2 to the start/stop button handler before the work begins;
                    // finishedStopRequest later passes 0.
                    enabledStartStopButtonHandler(2);
                }

                string mampPath = Settings.GetBaseMampPath();

                Parser parse = null;

                aw.Add2Log("I", "Initilizing parser after Preferences changed.");
                // Parsing runs on a thread-pool task so the UI thread is not blocked while the
                // config files are read.
                Task p = Task.Factory.StartNew(() =>
                {
                    parse = new Parser(mampPath + "conf\\apache\\httpd.conf", mampPath + "conf\\mysql\\my.ini");// may cause a second between the button gets disabled and the progressbar gets visible
                    aw.Add2Log("I", "Parser in Preferences init ok.");
                });

                
                // The continuation is scheduled on the synchronization context captured here, so
                // the stop call, the model updates and Close run back on the UI thread.
                p.ContinueWith((continuation)=>{
                    if (continuation.Exception == null)
                    {
                        if (parse != null) {
                            string mySQLPortFromConf = parse.GetMySQLPortFromConf();


                            if (stoppingServers != null)
                            {
                                stoppingServers();
                            }

                            aw.Add2Log("I", "Stopping all processes.");

                            string webserverName = Settings.ReadAppSetting("WebServer");


                            // The web server is chosen from the WebServer app setting on disk, not
                            // from the edited model; SaveAllChanges writes the edited value only
                            // after processes stop.
                            IWebServer server = ChooseWebServer(webserverName, parse);


                            ProccessStartManager st = null;

                            // When a configuration parser was passed to the constructor, its MySQL
                            // data directory is used; otherwise null is passed for it.
                            if (ParserConfiguration!=null)
                                st = new ProccessStartManager(this.finishedStopRequest, Convert.ToInt32(mySQLPortFromConf), ParserConfiguration.GetMySQLDataDirFromConf(), 8889, null, null);

                            else

                                st = new ProccessStartManager(this.finishedStopRequest, Convert.ToInt32(mySQLPortFromConf), null, 8889, null, null);


                            if (st != null)
                            {
                                // finishedStopRequest, given to the manager above, is the callback
                                // that continues with rewriting configs and restarting.
                                st.StopProcesses(stoppedAllProcesses, server);
                                data.ModelChanged = false;
                                data.BasicSettingsChanged = false;
                            }
                            else
                                throw new Exception("Problem in initializing ApplyChanges as ProccessStartManager is null.");
                        }
                        else
                        {
                            aw.Add2Log("E", "Parser object in Preferences null?");
                        }
                    }
                    else
                    {
                        // A fault in the parse task lands here, and startFailed lets the caller
                        // react before the window closes.
                        aw.Add2Log("E", "Exception in Preferences parse init and stopping services.");
                        if (continuation.Exception.Message != null)
                        {
                            aw.Add2Log("E", "Exception is:" + continuation.Exception.Message);
                        }
                        if (startFailed != null)
                        {
                            startFailed();
                        }

                    }

                    // Close is reached on every path of the continuation and is wrapped so that a
                    // failure while closing is logged rather than raised from the continuation.
                    try
                    {
                        Close();
                    }
                    catch(Exception ex)
                    {
                        aw.Add2Log("E", "Error in closing window after operation completes.");
                        aw.Add2Log("E", FileManager.GetAllMessagesFromExceptionAndInnerExceptionAsString(ex));
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
                
                
            }
            else
                Close();
            
        }

        /// <summary>
        /// When only basic settings changed, the flags are cleared and the same save path as after
        /// a stop is run directly, without stopping any processes first.
        /// </summary>
        private void ApplyBasicChangesNoRestart(object sender, RoutedEventArgs e)
        {
            if (data.BasicSettingsChanged == true)
            {
                Hide();

                data.ModelChanged = false;
                data.BasicSettingsChanged = false;

                // This writes the config files, saves the app settings and calls startAppsReq,
                // just as after a real stop.
                finishedStopRequest();
                Close();
            }
            else
                Close();
        }

        
        /// <summary>
        /// Finished server stops
        /// </summary>
        private void finishedStopRequest()
        {
            aw.Add2Log("I", "Finished stopping processes.");
            // Passes 0 to the start/stop button handler.
            if (enabledStartStopButtonHandler != null)
            {
                enabledStartStopButtonHandler(0);
            }

            //call parser to do its job

            aw.Add2Log("I", "Doing parsing and saving configurations.");
            // Configs are rewritten before startAppsReq below, so any servers started afterwards
            // read the new ports, document root and PHP settings.
            DoParsingAndSaving();



            aw.Add2Log("I", "Saving changes for general settings.");
            //call function to save everything to settings
            SaveAllChanges();

            data.ModelChanged = false;
            data.BasicSettingsChanged = false;
            
            // The value passed is the running state captured in the constructor.
            if (startAppsReq != null)
            {
                this.startAppsReq(areServersRunning);
            }
        }

        /// <summary>
        /// Does the parsing and saving.
        /// </summary>
        private void DoParsingAndSaving()
        {
            string mampPath = Settings.GetBaseMampPath();
            // The php.ini path is built from the version name for the selected version and cache
            // IDs; the concatenations add no separator after the base path.
            Parser parse = new Parser(mampPath + "conf\\apache\\httpd.conf", mampPath + "conf\\mysql\\my.ini", mampPath + "conf\\" + phpEngine.GetVersionName(data.PHPVersionID,data.PHPCacheID)+"\\php.ini");// may cause a second between the button gets disabled and the progressbar gets visible

            parse.writeDocumentRootToConf(data.DocumentRoot);
            parse.writeApachePortToConf(data.apacheport);
            parse.writeMySQLPortToConf(data.mysqlport);
            parse.writePHPVersion(phpEngine.GetVersionName(data.PHPVersionID, data.PHPCacheID));
            parse.writePHPIniDir(phpEngine.GetVersionName(data.PHPVersionID, data.PHPCacheID));
            parse.writeAdditionalLibrariesToPHP(phpEngine.GetVersionName(data.PHPVersionID, data.PHPCacheID));

            //nginx staff
            parse.writeNginxPortToConf(data.nginxport);
            parse.writeNginxPIDPath();
            parse.writeNginxDocumentRoot(data.DocumentRoot);
            parse.writeNginxAccessLog();
            parse.writeNginxErrorLog();
            parse.writeNginxAliasDocRoots();

            

            // The cache name is derived from both IDs, so changing either the version or the cache
            // changes what is written to php.ini.
            parse.writeCacheToPHPIni(phpEngine.GetCacheName(data.PHPVersionID, data.PHPCacheID));
            parse.WritePHPErrorLogToConf(FileManager.ClearExcessBackSlashes(mampPath + Constants.mainlogsPath + "phperror.log"));

            string phpVersionName = phpEngine.GetVersionName(data.PHPVersionID, data.PHPCacheID);

            // For example, a version name v gives the extension directory base path plus
            // bin\php\v\ext\, with repeated backslashes removed by ClearExcessBackSlashes.
            parse.WritePHPExtensionDirToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin\\php\\"+phpVersionName+"\\ext\\"));
            
            parse.WritePHPSessionSavePathToConf(mampPath + "bin\\php\\sessions\\");



            parse.WritemySQLPortToPhpMyAdminConf(data.mysqlport.ToString());

            parse.writePythonHomePath();

            parse.writePythonLibPath();

            // Every write above happens before SaveChanges, which is called once at the end.
            parse.SaveChanges();


            
        }

        private void configuratiorNotFinished()
        {
            ShowMAMPConfiguratorError();
        }

        private void ShowMAMPConfiguratorError()
        {
            MessageBox.Show(Properties.Resources.MAMP_ConfigureError, Properties.Resources.MAMP_Configuration, MessageBoxButton.OK, MessageBoxImage.Error);

            aw.Add2Log("E", "There was an error in configuration files. Did you changed or deleted configuration files so that it can not be reconfigured now?");
        }
        /// <summary>
        /// Closes the window after the servers have started
        /// </summary>
        private void finishedStartRequest()
        {
            // close
            this.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Normal,
                new Action(
                    delegate()
                    {
                        this.Close();
                    }));

            
        }

        /// <summary>
        /// After stopping all processes
        /// </summary>
        private void stoppedAllProcesses()
        {
            
        }

        #endregion

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            // Hands the snapshot to the registered settings handler so the caller can restore the
            // values from before the window opened.
            if (WindowBase.handleMAMPSettings != null)
            {
                //return previous data in handler for maindatacontext
                handleMAMPSettings(dataAtInit);
            }

            data.ModelChanged = false;
            data.BasicSettingsChanged = false;

            this.Close();
        }

        //sort of hadle events from textbox when it is changed
        private void tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each edited text box is recorded under its control name, so a later edit to the same
            // box replaces the earlier value.
            if (sender is TextBox)
            {
                TextBox s = (TextBox)sender;
                AddToChanges(s.Name, s.Text);
            }
            ShowAllDict();
        }

        private void cb_Click(object sender,RoutedEventArgs e)
        {
            if (sender is CheckBox)
            {
                CheckBox s = (CheckBox)sender;
                // A checked box is stored as "1" and an unchecked box as "0", under the box's
                // name.
                string checkedValue = s.IsChecked.Value ? "1" : "0";
                AddToChanges(s.Name, checkedValue);
            }
            ShowAllDict();
        }

        //the cache list is refilled when the PHP version changes and then gives -1, which SetPHPCacheIdFromConverter clamps to 0
        private void cmbCache_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // For example, a refilled list that reports index -1 sets PHPCacheID to 0, while index
            // 2 sets it to 2.
            if (sender is ComboBox)
            {
                SetPHPCacheIdFromConverter(((ComboBox)sender).SelectedIndex);
            }
        }
               

        /// <summary>
        /// Removing before adding keeps one entry per key; recording apacheport as "80" and then
        /// "8080" leaves only "8080".
        /// </summary>
        private void AddToChanges(string key, string value)
        {
            //add or rewrite
            if (dictChanges.ContainsKey(key))
            {
                dictChanges.Remove(key);
            }

            dictChanges.Add(key, value);
        }

        private void ShowAllDict()
        {
            // Writes every recorded change to the console as a key,value line.
            foreach (KeyValuePair<string, string> kvp in dictChanges)
            {
                Console.WriteLine("{0},{1}", kvp.Key, kvp.Value);
            }
        }

        

        /// <summary>
        /// Sets the model ports and the text boxes together, with 80 for both Apache and nginx and
        /// 3306 for MySQL.
        /// </summary>
        private void butSetDefaultPorts_Click(object sender, RoutedEventArgs e)
        {
            string newapacheport = "80";

            string newnginxport = "80";

            string newmysqlport = "3306";

            data.apacheport = Int32.Parse(newapacheport);
            data.nginxport = Int32.Parse(newnginxport);
            data.mysqlport = Int32.Parse(newmysqlport);

            this.apacheport.Text = newapacheport;
            this.nginxport.Text = newnginxport;
            this.mysqlport.Text = newmysqlport ;
        }

        /// <summary>
        /// Same as the handler above but with 8888, 7888 and 8889.
        /// </summary>
        private void butSetMAMPDefaultPorts_Click(object sender, RoutedEventArgs e)
        {
            string newapacheport = "8888";
            string newnginxport = "7888";
            string newmysqlport = "8889";

            data.apacheport = Int32.Parse(newapacheport);
            data.nginxport = Int32.Parse(newnginxport);
            data.mysqlport = Int32.Parse(newmysqlport);

            this.apacheport.Text = newapacheport;
            this.nginxport.Text = newnginxport;
            this.mysqlport.Text = newmysqlport;
        }

        private void butSelectDocRoot_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();

            fbd.Description = MAMP.Properties.Resources.Preferences_SelectRootFolderCaption;

            // The dialog opens at the current document root, and the model changes only when the
            // dialog returns OK.
            fbd.SelectedPath = data.DocumentRoot;

            System.Windows.Forms.DialogResult result = fbd.ShowDialog();


            if (result == System.Windows.Forms.DialogResult.OK)
            {
                data.DocumentRoot = fbd.SelectedPath;
            }
        }

        private string CompareAndGetNewFolderStructure(string path)
        {
            string completePath = string.Empty;

            // For example, with base path C:\MAMP\ the path C:\MAMP\htdocs becomes htdocs; a path
            // outside the base is returned unchanged.
            if (path.StartsWith(Settings.GetBaseMampPath()))
            {
                completePath = path.Replace(Settings.GetBaseMampPath(), "");
            }
            else
                completePath = path;

            return completePath;
        }

        /// <summary>
        /// Gets the real path for doc root.
        /// </summary>
        /// <returns></returns>
        private string GetRealPathForDocRoot()
        {
            string pathForDocRoot = data.DocumentRoot;
            string completePath = string.Empty;


            // A rooted path is used as is; a relative one such as htdocs becomes the base path
            // plus htdocs, joined with no separator added.
            if (System.IO.Path.IsPathRooted(pathForDocRoot))
            {
                completePath = pathForDocRoot;
            }
            else
                completePath = Settings.GetBaseMampPath() + pathForDocRoot;

            return completePath;
        }

        
        private void butOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            string pathToOpen = GetRealPathForDocRoot();

            try
            {
                // A missing folder is created first; if creation throws, a warning is shown and
                // nothing is opened.
                if (!Directory.Exists(pathToOpen))
                    FileManager.CheckAndCreateDirectory(pathToOpen, false, GetBaseMampPath());
            }
            catch (Exception)
            {
                MessageBox.Show("Could not create path to: "+pathToOpen +". Please check path location and your privilages." , "Create error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // Opening is tried separately, so a failure here shows its own message and does
                // not affect the created folder.
                OpenDocumentOnSystemWithException(pathToOpen);
            }
            catch (Exception)
            {
                MessageBox.Show("Could not open: " + pathToOpen + ". Please save changes and then try to open folder again. " , "Open error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }


        }
        /// <summary>
        /// Link clicked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Navigation.RequestNavigateEventArgs" /> instance containing the event data.</param>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // The link target is opened through the system rather than by navigating inside the
            // window.
            OpenDocumentOnSystem(e.Uri.ToString());
        }

        private void OK_ButtonClicked(object sender, RoutedEventArgs e)
        {
            // The same test is repeated inside ApplyChanges, so this branch only chooses what is
            // logged before the shared path runs.
            if (data.Equals(dataAtInit) == false)
            {
                aw.Add2Log("I", "After click on save. Data has changed. Restarting servers.");
                ApplyChanges(null, null);
            }
            else
            {
                aw.Add2Log("I", "After click on save. Data has not changed. No restart.");
                this.Close();
            }
        }

        private void setmenow_Click_1(object sender, RoutedEventArgs e)
        {
            data.PHPCacheID = 3;
        }

      

        /// <summary>
        /// Sets the PHP cache ID from converter.
        /// </summary>
        /// <param name="phpcacheid">The phpcacheid.</param>
        private void SetPHPCacheIdFromConverter(int phpcacheid)
        {
            // A new thread invokes back onto the UI dispatcher and waits, so the assignment runs
            // on the UI thread after the calling handler has returned; negative indexes are
            // clamped to 0 before assigning.
            Thread t = new Thread(new ThreadStart(() =>
            {
                this.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(
                        delegate()
                        {
                            if (phpcacheid < 0)
                                phpcacheid =0;
                            data.PHPCacheID = phpcacheid;
                        }));


            }));
            t.Start();
        }
    }
}

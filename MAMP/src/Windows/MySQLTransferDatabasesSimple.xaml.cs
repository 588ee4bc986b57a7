/*
 * Upgrades the MySQL data of a 5.6 installation to the 5.7 format and closes when finished. The
 * constructor accepts only the 5.6 to 5.7 transfer pair, recording it as the single target; any
 * other pair is logged and thrown. Once the window has rendered, DoTransfer runs on a background
 * task. For each target it waits for a MySQL pid file and runs mysql_upgrade.exe as root on the
 * configured port. It then waits for that process to exit and writes a version file. Progress text
 * reaches the UI by setting properties on the bound MAMPSettings through the dispatcher. A
 * continuation on the UI thread reports any failure, then closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using MAMP.Model;
using MAMP.Utility;
using ProccessHelper = stopProcessesMAMP.ProccessHelper;
using System.Threading.Tasks;

namespace MAMP.Windows {
    public partial class MySQLTransferDatabasesSimple : WindowBase {
        
        private ICollection<string> allfilesCP;
        private ICollection<string> allfoldersCP;

        int TransferFrom;
        int TransferTo;
        int DbSelection;
                
        MAMPSettings data;
        Logger.LoggerToFile log;

        string sourceDbPath;
        List<int> targetDbTypes;

        string MAMPDbFolder;

        event EventHandler<ProcessEventArgs> SendChunckOfData;

        /// <summary>
        /// DataContext is set to the settings object so bindings can show TransferMessages and
        /// MySQLDBVersion as the worker updates them.
        /// </summary>
        public MySQLTransferDatabasesSimple(int TransferFrom, int TransferTo, int DbSelection, MAMPSettings data, Logger.LoggerToFile log, string MAMPDbFolder) {
            InitializeComponent();

            this.TransferFrom = TransferFrom;
            this.TransferTo = TransferTo;
            this.DbSelection = DbSelection;
            this.data = data;
            this.log = log;
            this.targetDbTypes = new List<int>();
            this.MAMPDbFolder = MAMPDbFolder;
            this.DataContext = this.data;

            // This is the only accepted pair, so targetDbTypes always ends up holding exactly one
            // entry.
            if( TransferFrom == (int)MySQLType.MySQLType56 && TransferTo == (int)MySQLType.MySQLType57_and_57APD ) {
                targetDbTypes.Add((int)MySQLType.MySQLType57_and_57APD);
            }
            else {
                //programming error, this should never happend, before calling this method these constellation are tested and are allowed.
                log.Add2Log("E","Selected not allowed db upgrade paths.");
                throw new Exception("Selected not allowed db upgrade paths.");
            }

            // Chunks raised on this event are written to the log rather than shown in the window.
            SendChunckOfData += (object source, ProcessEventArgs args) => {
                log.Add2Log("I",args.message);
            };
        }

        /// <summary>
        /// Starting here lets the window appear before the worker begins, so progress messages have
        /// somewhere to show.
        /// </summary>
        protected override void OnContentRendered(EventArgs e) {
            base.OnContentRendered(e);

            DoTransfer();
        }

        private void Transfer_Click(object sender, RoutedEventArgs e) {
            DoTransfer();
        }

        /// <summary>
        /// Invoke is synchronous, so the worker thread waits until the UI thread has stored the
        /// text.
        /// </summary>
        public void DispatchOnMainThread(string text) {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate {
                    data.TransferMessages = text;
                }));
        }

        public void DispatchOnMainThread(int dbversion) {
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate {
                    data.MySQLDBVersion = dbversion;
                }));
        }

        public void DoTransfer() {

            // The body runs on a thread-pool thread, which is why every UI update below goes
            // through DispatchOnMainThread.
            Task t = Task.Factory.StartNew(() => {

                // The pid path doubles as the data folder, where the pid file is polled for and
                // where the version file is written.
                string mysqlProccessIdPath = Settings.GetBaseMampPath() + Constants.mysqlprocesspidpath;

                foreach( int target in targetDbTypes ) {

                    string dataFolderPath = string.Empty;
                    string SourceDb = string.Empty;

                    DispatchOnMainThread("Initializing database conversion...");

                    if( target == (int)MySQLType.MySQLType57_and_57APD ) {
                        dataFolderPath = mysqlProccessIdPath;
                    }
                    else {
                        // The constructor only ever adds the 5.7 target, so this branch is reached
                        // only if targetDbTypes is changed.
                        throw new Exception("Only allowed to 1 type db.");
                    }

                    SourceDb = Constants.APP_MYSQL;

                    string mysqlDir = FileManager.ChangeSlashToBackSlash(dataFolderPath);

                    List<string> pidFiles = null;

                    // wait until the running server has written its pid file.
                    do {
                        // The directory is polled again and again with no delay until at least one
                        // .pid file exists.
                        pidFiles = FileManager.GetAllFileNamesFromDirectoryWithFileMask(mysqlDir, "*.pid");
                    } while( pidFiles.Count < 1 );

                    string pidFile = string.Empty;
                    // Finding several pid files is only logged; the transfer goes on.
                    if( pidFiles.Count > 1 ) {
                        log.Add2Log("E","More than one MySQL pid file in destination db folder?");
                    }

                    // Each match overwrites pidFile, so the last file in the returned list is the
                    // one recorded.
                    foreach( string s in pidFiles ) {
                        pidFile = s;
                        log.Add2Log("I","MySQL PID file location is: " + pidFile);
                    }

                    string userLogin = "root";

                    DispatchOnMainThread("Upgrading to new database version started.");
                    log.Add2Log("I","Starting upgrade process.");

                    // The upgrade command template is filled with the root user as its first
                    // argument and the configured MySQL port as its second.
                    string mysqlCmd = " " + string.Format(Constants.mysqlCmdUpgradeMysqlCommand, userLogin, data.mysqlport.ToString());

                    // The call returns the process id without waiting, and no callbacks are
                    // passed. The busy loop below is what blocks until mysql_upgrade exits.
                    int upgradeProcessId = ProcessStartHelper.DoShellExecuteCommandErrorResultEventOutputBlockUIForSimpleNoWait(Settings.GetBaseMampPath(), @"bin\" + SourceDb + @"\bin\mysql_upgrade.exe", mysqlCmd, null, null, null);

                    // wait until the upgrade process has exited.
                    do {
                    } while( ProccessHelper.IsProcessActive(upgradeProcessId) );

                    log.Add2Log("I","Finished upgrade, Checking if mysqlupgrade is still active.");

                    DispatchOnMainThread("Writing MySQL version metadata...");
                    log.Add2Log("I","Writing MySQL version metadata...");
                    if( target == (int)MySQLType.MySQLType57_and_57APD ) {
                        // The version constant is written to a file directly under the data
                        // folder, without a separator added in between.
                        FileManager.SaveTextToFile(dataFolderPath + Constants.MySQLDBVersionFileNameSimple, Constants.MySQLVersion56, null);
                    }
                    log.Add2Log("I","Finished saving MySQL db version file.");
                }

                DispatchOnMainThread("Finished.");
                log.Add2Log("I","Finished complete mySQL upgrade process.");
            });

            // FromCurrentSynchronizationContext runs this continuation on the UI thread that
            // called DoTransfer, so the message box and Close are allowed here. A fault shows the
            // box and logs every message from the exception chain.
            t.ContinueWith(continuation => {
                if( continuation.Exception != null ) {
                    System.Windows.MessageBox.Show("There was an error in database upgrade. Please check log files.","Upgrade stopped",MessageBoxButton.OK,MessageBoxImage.Error);
                    log.Add2Log("E","There was an error in database upgrade. Please check log files.");

                    StringBuilder sb = new StringBuilder();
                    ICollection<string> messages = FileManager.GetAllMessagesFromExceptionAndInnerException(continuation.Exception);

                    foreach( string s in messages ) {
                        sb.AppendLine(s);
                    }

                    log.Add2Log("E",sb.ToString());
                }
                // The window closes whether or not the upgrade succeeded.
                this.Close();
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private bool CopyDbFiles(string SourceDbPath, string TargetDbPath) {
            return false;
        }

        private void LoginAndConvert() {
        }
    }
}

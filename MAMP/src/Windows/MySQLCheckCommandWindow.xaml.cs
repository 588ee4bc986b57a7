/*
 * A dialog that runs one MySQL maintenance tool chosen at construction: repair, upgrade or check.
 * The constructor fills the title, header and button text from resources for that command. It also
 * subscribes a handler that appends each output chunk to the list box. Clicking the command button
 * reads that command's argument string from the app settings. It then starts mysql_upgrade for the
 * upgrade case, or mysqlcheck.exe otherwise, passing the result, exception and output callbacks.
 * Both completion callbacks hide the busy indicator on the UI thread and scroll to the last line.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using MAMP.Model;
using MAMP.Utility;

namespace MAMP.Windows {
    public partial class MySQLCheckCommandWindow : WindowBase {

        /// <summary>
        /// Set once by the constructor. Both the captions and the tool that DoCommand_Click
        /// launches are chosen from it.
        /// </summary>
        public MySQLToolsCommandEnum commandType { get; set; }

        /// <summary>
        /// Passed to the process helper as the output channel; the constructor's subscriber writes
        /// each message into lstCommandLines.
        /// </summary>
        public event EventHandler<ProcessEventArgs> SendChunckOfData;

        public MySQLCheckCommandWindow(MySQLToolsCommandEnum command) {
            InitializeComponent();

            commandType = command;

            // The list box may only be changed on the UI thread, so each chunk is marshalled
            // through Dispatcher.Invoke before it is added.
            SendChunckOfData += (object source, ProcessEventArgs args) => {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                    delegate {
                        lstCommandLines.Items.Add(args.message);
                        ScrollToLatestItem();
                    }));
            };

            // Any value other than repair or update falls through to the check captions, which
            // matches the argument choice in DoCommand_Click.
            if( commandType == MySQLToolsCommandEnum.repair ) {
                this.Title = MAMP.Properties.Resources.MySQLTools_RepairCaption;
                lblCommandActionHeader.Content = MAMP.Properties.Resources.MySQLTools_RepairText;
                DoCommand.Content = MAMP.Properties.Resources.MySQLTools_RepairCommand;
            } 
            else if ( commandType == MySQLToolsCommandEnum.update ) {
                this.Title = MAMP.Properties.Resources.MySQLTools_UpgradeCaption;
                lblCommandActionHeader.Content = MAMP.Properties.Resources.MySQLTools_UpgradeText;
                DoCommand.Content = MAMP.Properties.Resources.MySQLTools_UpgradeCommand;
            }
            else {  //MySQLToolsCommandEnum.verify
                this.Title = MAMP.Properties.Resources.MySQLTools_CheckCaption;
                lblCommandActionHeader.Content = MAMP.Properties.Resources.MySQLTools_CheckText;
                DoCommand.Content = MAMP.Properties.Resources.MySQLTools_CheckCommand;
            }
        }

        private void CancelInstall_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void DoCommand_Click(object sender, RoutedEventArgs e) {
            // Output from a previous run is cleared so the list shows only the current command.
            lstCommandLines.Items.Clear();
            ScrollToLatestItem();
            // The indicator is hidden again only by ResultWithString or ExceptionResult.
            ActionInProgress.Visibility = Visibility.Visible; //when command is finished set it back to hidden.

            string cmdarguments = String.Empty;

            if ( commandType == MySQLToolsCommandEnum.repair ) {
                log.Add2Log("I","Selected repair command.");
                // string.Format is called with no arguments, so the setting text comes back with
                // doubled braces collapsed. A {0} placeholder in it would throw a FormatException.
                // The leading space separates the arguments from the executable path.
                cmdarguments = " " + string.Format(Settings.ReadAppSetting("RepairMysqlCommand"));
            }
            else if ( commandType == MySQLToolsCommandEnum.update ) {
                log.Add2Log("I","Selected upgrade command.");
                cmdarguments = " " + string.Format(Settings.ReadAppSetting("UpgradeMysqlCommand"));
            }
            else { //check
                log.Add2Log("I","Selected check command.");
                cmdarguments = " " + string.Format(Settings.ReadAppSetting("CheckMysqlCommand"));
            }

            log.Add2Log("I","Starting mysql command:" + cmdarguments);

            if ( commandType == MySQLToolsCommandEnum.update ) {
                // The upgrade tool is named without an extension here, while the check branch
                // names mysqlcheck.exe explicitly.
                ProcessStartHelper.DoShellExecuteCommandErrorResultEventOutput(Settings.GetBaseMampPath(), @"bin\mysql\bin\mysql_upgrade", cmdarguments, ResultWithString, ExceptionResult, SendChunckOfData);
            }
            else {
                ProcessStartHelper.DoShellExecuteCommandErrorResultEventOutput(Settings.GetBaseMampPath(), @"bin\mysql\bin\mysqlcheck.exe", cmdarguments, ResultWithString, ExceptionResult, SendChunckOfData);
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// The output string s is not used; the lines were already streamed into the list through
        /// SendChunckOfData.
        /// </summary>
        private void ResultWithString(string s) {
            log.Add2Log("I","Got string from mysql command.");

            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate {
                    ActionInProgress.Visibility = Visibility.Hidden;
                    ScrollToLatestItem();
                }));
        }

        private void ExceptionResult(Exception e) {
            // Only the log text differs between the two branches; both report the failure with
            // level E.
            if( e.Message != null ) {
                log.Add2Log("E","Error ic executing mysql command:" + e.Message);
            }
            else {
                log.Add2Log("E","Error ic executing mysql command");
            }

            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate {
                    ActionInProgress.Visibility = Visibility.Hidden;
                    ScrollToLatestItem();
                }));
        }

        /// <summary>
        /// With more than one item, it selects and scrolls to the last one; for example, 5 items
        /// select index 4. A list with zero or one item is left unchanged. Any exception is logged
        /// rather than thrown, so a scrolling failure cannot break the callbacks that call it.
        /// </summary>
        private void ScrollToLatestItem() {
            try {
                int itemsCount = lstCommandLines.Items.Count;

                if( itemsCount > 1 ) {
                    lstCommandLines.SelectedIndex = itemsCount - 1;
                    lstCommandLines.ScrollIntoView(lstCommandLines.Items[lstCommandLines.Items.Count - 1]);
                }
            }
            catch( Exception ex ) {
                log.Add2Log("E","Error in scrolling items: " + ex.Message);
            }
        }
    }
}

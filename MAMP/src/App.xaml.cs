/*
 * Decides how the WPF application starts and records unhandled UI-thread exceptions. At startup it
 * logs its process name, and if another process already has that name it shuts down with exit code
 * 1. Otherwise it picks the first window by setting StartupUri. When the CheckForMAMPPro setting
 * is true and a PRO installation is found, that is the launch dialog; in every other case it is
 * the control panel. The exception handler appends the exception's message, inner message and
 * stack trace to MampAppErr.log in the logs folder.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Diagnostics;
using MAMP.Utility;

namespace MAMP {

    public partial class App : Application {

        Logger.LoggerToFile log = new Logger.LoggerToFile(Constants.mampFreeLogFile);

        protected override void OnStartup(StartupEventArgs e) {
            base.OnStartup(e);

            string thisprocessname = Process.GetCurrentProcess().ProcessName;
            log.Add2Log("I","ProcessName: " + thisprocessname);

            bool multipleinstance = false;
            // The running process is counted too, so any count above one means a second copy with
            // the same process name is already running.
            if( Process.GetProcesses().Count(p => p.ProcessName == thisprocessname) > 1 ) {
                multipleinstance = true;
            }

            if( multipleinstance ) {
                log.Add2Log("I","Shutting down, multiple instances are not allowed.");

                // StartupUri is left unset on this branch, so no window is opened before the
                // shutdown.
                this.Shutdown(1);
            }
            else {

                log.Add2Log("I","Checking MAMP PRO.");

                // Only a true value leads on to the installation check. A false value skips
                // straight to the control panel, like the else branch below.
                bool checkForMAMPPRO = Convert.ToBoolean(Settings.ReadAppSetting("CheckForMAMPPro"));
                log.Add2Log("I","Done reading app setting.");
                if( checkForMAMPPRO ) {
                    log.Add2Log("I","Checking if PRO version is installed.");
                    if( FileManager.CheckIfProIsInstalled() ) {
                        log.Add2Log("I","Starting Launch MAMP or MAMP PRO dialog.");

                        // The relative URI is resolved against the application's own resources, so
                        // the XAML path must match the project layout.
                        StartupUri = new System.Uri("Windows\\LaunchWindow.xaml",UriKind.Relative);

                    }
                    else {
                        log.Add2Log("I","Opening MAMP control panel.");
                        StartupUri = new System.Uri("ControlPanel.xaml",UriKind.Relative);
                    }
                }
                else {
                    log.Add2Log("I","Opening MAMP control panel.");
                    StartupUri = new System.Uri("ControlPanel.xaml",UriKind.Relative);
                }

            }
        }

        private void DispatcherUnhandledExceptionEventHandler(object sender,DispatcherUnhandledExceptionEventArgs e) {

            // The file name is appended with no separator, so the folder string must already end
            // with one for the log to land inside that folder.
            string mampAppErrorLogFile = Settings.GetGeneralMAMPLogsFolder() + "MampAppErr.log";

            if( e.Exception != null ) {
                SimpleLogger.Add2LogDirectly(mampAppErrorLogFile,"\n----Exception------\n");
                SimpleLogger.Add2LogDirectly(mampAppErrorLogFile,e.Exception.Message);
            }
            if( e.Exception.InnerException != null ) {
                SimpleLogger.Add2LogDirectly(mampAppErrorLogFile,"\n----InnerException------\n");
                SimpleLogger.Add2LogDirectly(mampAppErrorLogFile,e.Exception.InnerException.Message);
            }
            if( e.Exception.StackTrace != null ) {
                SimpleLogger.Add2LogDirectly(mampAppErrorLogFile,"\n----Stack Trace------\n");
                SimpleLogger.Add2LogDirectly(mampAppErrorLogFile,e.Exception.StackTrace);
            }
            // Leaving Handled false means WPF still treats the exception as unhandled after it has
            // been logged.
            e.Handled = false;
        }

    }
}

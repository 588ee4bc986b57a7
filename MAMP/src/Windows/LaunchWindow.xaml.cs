using System.Diagnostics;
using System.Windows;
using MAMP.Utility;

namespace MAMP.Windows {

    /// <summary>
    /// Opened at startup when the Pro edition is installed beside this one; lets the user choose
    /// which of the two to run.
    /// </summary>
    public partial class LaunchWindow : Window {

        public LaunchWindow() {
            InitializeComponent();

            this.Title = MAMP.Properties.Resources.MAMP_Title;
            txtLaunchMessage.Text = MAMP.Properties.Resources.MAMP_StartLaunchMessage;
            butLaunchMAMP.Content = MAMP.Properties.Resources.MAMP_StartLaunchMAMP;
            butLaunchMAMPPRO.Content = MAMP.Properties.Resources.MAMP_StartLaunchMAMPPRO;
        }

        /// <summary>
        /// Opens the control panel; it is shown before this window closes, so the application
        /// (ShutdownMode OnLastWindowClose) keeps running.
        /// </summary>
        private void butLaunchMAMP_Click(object sender, RoutedEventArgs e) {
            SimpleLogger.Add2LogDirectly("Launch window: opening the MAMP control panel.");

            new ControlPanel().Show();
            this.Close();
        }

        /// <summary>
        /// Starts the Pro edition's exe from the install folder and ends this application.
        /// </summary>
        private void butLaunchMAMPPRO_Click(object sender, RoutedEventArgs e) {
            string proPath = Settings.GetBaseMampPath() + @"MAMPPRO.exe";
            SimpleLogger.Add2LogDirectly("Launch window: starting " + proPath);

            Process.Start(proPath);
            Application.Current.Shutdown();
        }
    }
}

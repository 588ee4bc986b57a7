/*
 * Bindable model of the main settings and state, whose notifying setters all route through
 * OnPropertyChanged. That method sorts changes into two dirty flags: the four startup options set
 * BasicSettingsChanged, IsRunning sets neither, and every other notifying property sets
 * ModelChanged. Equals compares the subset of values that define the server setup, so two
 * snapshots can be checked for real differences regardless of those flags. Neither flag is cleared
 * by this class.
 */
using MAMP.Utility;
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace MAMP.Model
{
    public class MAMPSettings : INotifyPropertyChanged, IEquatable<MAMPSettings>
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Set by any notifying property except IsRunning and the four startup options handled
        /// separately in OnPropertyChanged.
        /// </summary>
        public bool ModelChanged { get; set; }
        /// <summary>
        /// Tracks only StartWhenMAMPStart, StopWhenMAMPStop, OpenStartPageOnMAMPStart and
        /// CheckForMAMPPro, so edits to those can be told apart from server changes.
        /// </summary>
        public bool BasicSettingsChanged { get; set; }
        /// <summary>
        /// Only the two flags are set; PHPData stays null until a caller assigns it.
        /// </summary>
        public MAMPSettings()
        {
            ModelChanged = false;
            BasicSettingsChanged = false;
        }

        public long id { get; set; }
        private int _PHPCacheID;
        public int PHPCacheID { get => _PHPCacheID; set { _PHPCacheID = value; OnPropertyChanged("PHPCacheID"); } }
        private int _PHPVersionID;
        public int PHPVersionID { get => _PHPVersionID; set { _PHPVersionID = value; OnPropertyChanged("PHPVersionID"); } }
        /// <summary>
        /// serveradmin and servername are plain auto-properties here, so they neither notify nor
        /// mark the model changed, and Equals ignores them.
        /// </summary>
        public string serveradmin { get; set; }
        public string servername { get; set; }
        private int _apacheport;
        public int apacheport { get => _apacheport; set { _apacheport = value; OnPropertyChanged("apacheport"); } }
        private int _mysqlport;
        public int mysqlport { get => _mysqlport; set { _mysqlport = value; OnPropertyChanged("mysqlport"); } }
        private int _nginxport;
        public int nginxport { get => _nginxport; set { _nginxport = value; OnPropertyChanged("nginxport"); } }
        private string _DocumentRoot;
        public string DocumentRoot { get => _DocumentRoot; set { _DocumentRoot = value; OnPropertyChanged("DocumentRoot"); } }
        private bool _SystemStartApacheMySQL;
        public bool SystemStartApacheMySQL { get => _SystemStartApacheMySQL; set { _SystemStartApacheMySQL = value; OnPropertyChanged("SystemStartApacheMySQL"); } }
        private bool _StartWhenMAMPStart;
        public bool StartWhenMAMPStart { get => _StartWhenMAMPStart; set { _StartWhenMAMPStart = value; OnPropertyChanged("StartWhenMAMPStart"); } }
        private bool _StopWhenMAMPStop;
        public bool StopWhenMAMPStop { get => _StopWhenMAMPStop; set { _StopWhenMAMPStop = value; OnPropertyChanged("StopWhenMAMPStop"); } }
        private bool _OpenStartPageOnMAMPStart;
        public bool OpenStartPageOnMAMPStart { get => _OpenStartPageOnMAMPStart; set { _OpenStartPageOnMAMPStart = value; OnPropertyChanged("OpenStartPageOnMAMPStart"); } }
        private bool _CheckForMAMPPro;
        public bool CheckForMAMPPro { get => _CheckForMAMPPro; set { _CheckForMAMPPro = value; OnPropertyChanged("CheckForMAMPPro"); } }
        private bool _IsMenuVisibile;
        public bool IsMenuVisibile { get => _IsMenuVisibile; set { _IsMenuVisibile = value; OnPropertyChanged("IsMenuVisibile"); } }
        /// <summary>
        /// Assigning the value already held still raises the event and sets ModelChanged, since no
        /// setter compares old and new values.
        /// </summary>
        private bool _IsMySQLActiveProcess;
        public bool IsMySQLActiveProcess { get => _IsMySQLActiveProcess; set { _IsMySQLActiveProcess = value; OnPropertyChanged("IsMySQLActiveProcess"); } }
        public string logfilesdir { get; set; }
        public string mysqlerrorloglocation { get; set; }
        private string _StartPageForMAMP;
        public string StartPageForMAMP { get => _StartPageForMAMP; set { _StartPageForMAMP = value; OnPropertyChanged("StartPageForMAMP"); } }
        private string _StopMysqlCommand;
        public string StopMysqlCommand { get => _StopMysqlCommand; set { _StopMysqlCommand = value; OnPropertyChanged("StopMysqlCommand"); } }
        private string _CheckMysqlCommand;
        public string CheckMysqlCommand { get => _CheckMysqlCommand; set { _CheckMysqlCommand = value; OnPropertyChanged("CheckMysqlCommand"); } }
        private string _RepairMysqlCommand;
        public string RepairMysqlCommand { get => _RepairMysqlCommand; set { _RepairMysqlCommand = value; OnPropertyChanged("RepairMysqlCommand"); } }
        private string _UpgradeMysqlCommand;
        public string UpgradeMysqlCommand { get => _UpgradeMysqlCommand; set { _UpgradeMysqlCommand = value; OnPropertyChanged("UpgradeMysqlCommand"); } }
        private string _PHPMin;
        public string PHPMin { get => _PHPMin; set { _PHPMin = value; OnPropertyChanged("PHPMin"); } }
        private string _PHPMax;
        public string PHPMax { get => _PHPMax; set { _PHPMax = value; OnPropertyChanged("PHPMax"); } }
        private string _appversion;
        public string appversion { get => _appversion; set { _appversion = value; OnPropertyChanged("appversion"); } }
        private bool _IsRunning;
        /// <summary>
        /// IsRunning is excluded from both dirty flags, so toggling the running state never makes
        /// the settings look edited.
        /// </summary>
        public bool IsRunning { get => _IsRunning; set { _IsRunning = value; OnPropertyChanged("IsRunning"); } }
        private string _WebServer;
        public string WebServer { get => _WebServer; set { _WebServer = value; OnPropertyChanged("WebServer"); } }
        private bool _UpdateAccessRights;
        public bool UpdateAccessRights { get => _UpdateAccessRights; set { _UpdateAccessRights = value; OnPropertyChanged("UpdateAccessRights"); } }
        private string _TransferMessages;
        public string TransferMessages { get => _TransferMessages; set { _TransferMessages = value; OnPropertyChanged("TransferMessages"); } }
        private int _MySQLOldDBVersion;
        public int MySQLOldDBVersion { get => _MySQLOldDBVersion; set { _MySQLOldDBVersion = value; OnPropertyChanged("MySQLOldDBVersion"); } }
        private int _MySQLDBVersion;
        public int MySQLDBVersion { get => _MySQLDBVersion; set { _MySQLDBVersion = value; OnPropertyChanged("MySQLDBVersion"); } }
        /// <summary>
        /// Replacing this collection raises no notification, and edits inside it affect neither
        /// dirty flag.
        /// </summary>
        public ObservableCollection<PHPVersionMAMP> PHPData { get; set; }

        protected void OnPropertyChanged(string name)
        {
            // Example: setting CheckForMAMPPro sets BasicSettingsChanged but leaves ModelChanged
            // alone; setting apacheport to 8888 sets ModelChanged; setting IsRunning sets neither,
            // yet all three still raise PropertyChanged below.
            if (name == "StartWhenMAMPStart" || name == "StopWhenMAMPStop" || name == "OpenStartPageOnMAMPStart" || name == "CheckForMAMPPro")
            {
                this.BasicSettingsChanged = true;
            }
            else if (name != "IsRunning"){
                this.ModelChanged = true;
            }
            
            // Local copy of the delegate so an unsubscribe on another thread between the check and
            // the call cannot lead to invoking null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
            
        }

        /// <summary>
        /// Compares twelve values: the three ports, the four startup options, start page, PHP
        /// version and cache IDs, document root and web server. Strings compare by value through
        /// ==, and two nulls count as equal. The MySQL commands, PHPMin, PHPMax and IsRunning are
        /// not checked. modeldata must not be null, since its members are read directly. Example:
        /// two instances alike except for WebServer return false.
        /// </summary>
        public bool Equals(MAMPSettings modeldata)
        {
            if (apacheport == modeldata.apacheport &&
                nginxport == modeldata.nginxport && 
                mysqlport == modeldata.mysqlport &&
                StartWhenMAMPStart == modeldata.StartWhenMAMPStart &&
                StopWhenMAMPStop == modeldata.StopWhenMAMPStop &&
                CheckForMAMPPro == modeldata.CheckForMAMPPro &&
                OpenStartPageOnMAMPStart == modeldata.OpenStartPageOnMAMPStart &&
                StartPageForMAMP == modeldata.StartPageForMAMP &&
                PHPVersionID == modeldata.PHPVersionID &&
                PHPCacheID == modeldata.PHPCacheID &&
                DocumentRoot == modeldata.DocumentRoot &&
                WebServer == modeldata.WebServer)
            {
                return true;
            }

            return false;
           
        }
        
    }
}

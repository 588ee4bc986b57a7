/*
 * Holds the application's settings as a bindable model. Most server, port, PHP and startup
 * properties raise PropertyChanged through OnPropertyChanged, which also sets ModelChanged so a
 * caller can tell that something was edited since construction. Plain auto-properties such as the
 * SMTP, PHP error-display and DNS account fields neither notify nor mark the model as changed.
 * ModelChanged is never cleared by this class, so resetting it after filling or saving an instance
 * is up to the caller.
 */
using MAMP.Utility;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MAMP.Model
{
    public class AppSettings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Starts false and becomes true on the first notifying set; nothing here turns it back to
        /// false.
        /// </summary>
        public bool ModelChanged { get; set; }
        /// <summary>
        /// Only ModelChanged is assigned here and no notifying property is touched, so a new
        /// instance reports no change.
        /// </summary>
        public AppSettings() {
            ModelChanged = false;
        }

        public long id { get; set; }
        /// <summary>
        /// Both FCGI flags are plain auto-properties, so changing either raises no PropertyChanged
        /// and leaves ModelChanged as it was.
        /// </summary>
        public bool IsFCGIModeEnabled { get; set; }
        public bool EnableFCGIMode { get; set; }
        private int _PHPCacheID;
        /// <summary>
        /// Notifying setters fire on every assignment, including writing the value already held, so
        /// assigning 3 over 3 still sets ModelChanged to true.
        /// </summary>
        public int PHPCacheID { get => _PHPCacheID; set { _PHPCacheID = value; OnPropertyChanged("PHPCacheID"); } }
        private int _PHPVersionID;
        public int PHPVersionID { get => _PHPVersionID; set { _PHPVersionID = value; OnPropertyChanged("PHPVersionID"); } }
        /// <summary>
        /// The SMTP, PHP error-reporting and dynamic DNS account fields are plain auto-properties:
        /// bound views are not told of changes made in code, and edits do not set ModelChanged.
        /// </summary>
        public string smtpdomain { get; set; }
        public string smtpport { get; set; }
        public bool smtpauthentication { get; set; }
        public string smtpusername { get; set; }
        public string smtppassword { get; set; }
        public bool smtpssl { get; set; }
        public string smtplogfile { get; set; }
        public bool PhpErrorLog_startuperrors { get; set; }
        public bool PHPAllErrorsAndWarnings { get; set; }
        public bool PHPDispalyErrors { get; set; }
        public bool PHPDispalyWarnings { get; set; }
        public bool PHPDispalyNoticies { get; set; }
        public bool PHPDispalyOther { get; set; }
        public string PHPEnterOther { get; set; }
        public bool PHPDisplayTo { get; set; }
        public bool PHPLogTo { get; set; }
        public string logfilesPHP { get; set; }
        public string DynDNSUserName { get; set; }
        public string DynDnsPassword { get; set; }
        public string EasyDynDnsUsername { get; set; }
        public string EasyDynDnsPassword { get; set; }
        public string NoIpUsername { get; set; }
        public string NoIpPassword { get; set; }
        public string DnsOMaticUsername { get; set; }
        public string DnsOMaticPassword { get; set; }
        private string _serveradmin;
        /// <summary>
        /// The name passed to OnPropertyChanged must match the property name exactly, or bindings
        /// watching this property will not refresh.
        /// </summary>
        public string serveradmin { get => _serveradmin; set { _serveradmin = value; OnPropertyChanged("serveradmin"); } }
        private string _servername;
        public string servername { get => _servername; set { _servername = value; OnPropertyChanged("servername"); } }
        private int _apacheport;
        public int apacheport { get => _apacheport; set { _apacheport = value; OnPropertyChanged("apacheport"); } }
        private int _mysqlport;
        public int mysqlport { get => _mysqlport; set { _mysqlport = value; OnPropertyChanged("mysqlport"); } }
        private int _sslport;
        public int sslport { get => _sslport; set { _sslport = value; OnPropertyChanged("sslport"); } }
        private int _smtpRelayPort;
        public int smtpRelayPort { get => _smtpRelayPort; set { _smtpRelayPort = value; OnPropertyChanged("smtpRelayPort"); } }
        private string _mysqlpassword;
        public string mysqlpassword { get => _mysqlpassword; set { _mysqlpassword = value; OnPropertyChanged("mysqlpassword"); } }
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
        private bool _ClearLogsOnStartup;
        public bool ClearLogsOnStartup { get => _ClearLogsOnStartup; set { _ClearLogsOnStartup = value; OnPropertyChanged("ClearLogsOnStartup"); } }
        private bool _TrayStartOnSystemStart;
        public bool TrayStartOnSystemStart { get => _TrayStartOnSystemStart; set { _TrayStartOnSystemStart = value; OnPropertyChanged("TrayStartOnSystemStart"); } }
        private string _StartPageForMAMP;
        public string StartPageForMAMP { get => _StartPageForMAMP; set { _StartPageForMAMP = value; OnPropertyChanged("StartPageForMAMP"); } }
        private bool _CheckForMAMPPro;
        public bool CheckForMAMPPro { get => _CheckForMAMPPro; set { _CheckForMAMPPro = value; OnPropertyChanged("CheckForMAMPPro"); } }
        public string logfilesdir { get; set; }
        public bool localmysqlonly { get; set; }
        public string mysqlerrorloglocation { get; set; }
        public string dnsservicelogfile { get; set; }
        public int DnsStartType { get; set; }
        private int _DnsUpdateInterval;
        public int DnsUpdateInterval { get => _DnsUpdateInterval; set { _DnsUpdateInterval = value; OnPropertyChanged("DnsUpdateInterval"); } }
        /// <summary>
        /// This backing field is public, so writing it directly skips the setter: no event is
        /// raised and ModelChanged stays as it was. The same holds for _InvalidDocumentRoot and
        /// _InvalidIPAddress.
        /// </summary>
        public bool _AskToUpdate;
        public bool AskToUpdate { get => _AskToUpdate; set { _AskToUpdate = value; OnPropertyChanged("AskToUpdate"); } }
        public bool _InvalidDocumentRoot;
        public bool InvalidDocumentRoot { get => _InvalidDocumentRoot; set{ _InvalidDocumentRoot = value; OnPropertyChanged("InvalidDocumentRoot"); } }
        private bool _IsXDebugEnabled;
        public bool IsXDebugEnabled { get => _IsXDebugEnabled; set { _IsXDebugEnabled = value; OnPropertyChanged("IsXDebugEnabled"); } }
        public bool _InvalidIPAddress;
        public bool InvalidIPAddress { get => _InvalidIPAddress; set { _InvalidIPAddress = value; OnPropertyChanged("InvalidIPAddress"); } }
        private bool _IgnoreMAMPServers;
        public bool IgnoreMAMPServers { get => _IgnoreMAMPServers; set { _IgnoreMAMPServers = value; OnPropertyChanged("IgnoreMAMPServers"); } }
        private string _phpversion;
        public string phpversion { get => _phpversion; set { _phpversion = value; OnPropertyChanged("phpversion"); } }
        private string _phpcache;
        public string phpcache { get => _phpcache; set { _phpcache = value; OnPropertyChanged("phpcache"); } }

        /// <summary>
        /// Replacing this collection raises no notification, and adding or removing modules inside
        /// it does not touch ModelChanged.
        /// </summary>
        public virtual ObservableCollection<ApacheModule> ApacheModuleList { get; set; }
        /// <summary>
        /// Every notifying setter ends up here: the model is marked as changed first, then
        /// PropertyChanged is raised with the given name.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            this.ModelChanged = true;
            // Copying the delegate to a local means a subscriber removed on another thread between
            // the null check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // With no subscribers the event is skipped, but ModelChanged has already been set
                // above.
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}

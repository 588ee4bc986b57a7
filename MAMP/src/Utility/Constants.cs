/*
 * Groups compile-time strings: relative paths, process names, app and service names, MySQL version
 * data and nginx.conf patterns. Every folder constant ends with a backslash, so callers append
 * names directly, as Settings does with mainlogsPath and LoggerToFile then does with its file
 * name.
 */
namespace MAMP.Utility
{
    /// <summary>
    /// Names, relative paths and configuration patterns shared by the programs. Paths are
    /// relative to Settings.GetBaseMampPath().
    /// </summary>
    public static class Constants
    {
        // configuration and data paths
        public const string mainconfPath = @"conf\";
        /// <summary>
        /// Appended to the base path and passed quoted after -f when ApacheWebServer starts
        /// httpd.exe.
        /// </summary>
        public const string apacheconfpath = @"conf\apache\httpd.conf";
        public const string mysqlconfpath = @"conf\mysql\my.ini";
        /// <summary>
        /// Passed after -c when NginxWebServer starts nginx, with -p pointing at its bin\nginx
        /// folder.
        /// </summary>
        public const string nginxConfPath = @"conf\nginx\nginx.conf";
        public const string phpMyAdminFolder = @"bin\phpMyAdmin\";
        public const string mainlogsPath = @"logs\";
        public const string MampDbFolder = @"db\";
        public const string mysqlprocesspidpath = @"db\mysql\";
        public const string apacheprocesspidpath = @"bin\apache\logs\httpd.pid";
        public const string NginxProcessPidPath = @"bin\nginx\logs\nginx.pid";
        public const string vhostfilesfolder = @"bin\mamp\vhost\";
        public const string mampFreeLogFile = "mamp.log";

        // process names
        public const string PROC_APACHE = "httpd";
        public const string PROC_MYSQL = "mysqld";
        public const string PROC_NGINX = "nginx";
        /// <summary>
        /// A process name without .exe; NginxWebServer's StopProcesses kills every process with
        /// this name.
        /// </summary>
        public const string PROC_PHP_CGI = "php-cgi";
        public const string appName = "MAMP";
        public const string appNamePRO = "MAMPPRO";
        public const string appSysTray = "MAMPSysTray";
        public const string appServprocManagment = "MAMPServprocManagment";

        // application and service names
        public const string APP_APACHE = "Apache";
        public const string APP_MYSQL = "mysql";
        /// <summary>
        /// Returned by NginxWebServer.GetName, as APP_APACHE is by ApacheWebServer.GetName.
        /// </summary>
        public const string nginx_app = "Nginx";
        public const string mysql_app = "mysql";
        public const string apacheservicename = "MAMPApache";
        public const string mysqlservicename = "MAMPMySQL";
        public const string eventLog_Application = "Application";
        public const string eventLog_apacheservice = "apache service";
        public const string registryIsFree = "isFree";
        public const string registryMAMPPathKey = "path";
        public const string mampdownloadsite = "www.product-home.example";

        // MySQL version files and upgrade command ({0} user, {1} port)
        public const string MySQLVersion56 = "5.6";
        public const string MySQLDBVersionFileNameSimple = "dbversion.txt";
        public const string mysqlCmdUpgradeMysqlCommand = "--user={0} --password=root --host=127.0.0.1 --port={1}";

        // nginx.conf patterns and the lines written in their place
        public const string NginxPortListen = "listen ";
        public const string NginxPidPath = "pid ";
        public const string NginxDocRootText = "root ";
        public const string NginxAccessLogPath = "access_log ";
        public const string NginxErrorLogPath = "error_log ";
        public const string NginxAliasDocRootPath = "alias ";
        public const string NginxPHPCGIPath = "fastcgi_pass ";
        /// <summary>
        /// Same relative path as NginxProcessPidPath.
        /// </summary>
        public const string NginxConfigureTextPidLocation = @"bin\nginx\logs\nginx.pid";
        public const string NginxConfigureTextPid = "pid {0};";
        public const string NginxConfigureTextRoot = "root \"{0}\";";
        /// <summary>
        /// {0} must end with a separator because logs is appended directly: with C:/MAMP/ this
        /// gives access_log C:/MAMP/logs/nginx_access.log; and the error log pattern works the same
        /// way.
        /// </summary>
        public const string NginxConfigureTextAccess = "access_log {0}logs/nginx_access.log;";
        public const string NginxConfigureTextErrorLog = "error_log {0}logs/nginx_error.log;";
        public const string NginxConfigureTextBinLocations = "alias {0}bin;";
    }
}

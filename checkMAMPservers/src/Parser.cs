/*
 * Loads the Apache, MySQL, php.ini, Nginx and phpMyAdmin configuration files into strings when an
 * instance is built, then reads settings out of that text with regular expressions and rewrites
 * settings by string replacement. Getters return the found value, or an empty string when the
 * pattern does not match; the Nginx port and GetPHPShortName throw instead. Write methods change
 * only the in-memory text, and nothing reaches disk until SaveChanges writes the Apache, MySQL,
 * php.ini and phpMyAdmin texts back. The usual order is: construct, call any number of write
 * methods, then call SaveChanges once.
 */
using MAMP.Helpers;
using MAMP.Utility;
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace checkMAMPservers
{
    /// <summary>
    /// Each instance holds one snapshot of the files taken in its constructor, and edits made by
    /// write methods build up in that snapshot. Two instances over the same files do not see each
    /// other's unsaved edits, and whichever saves last overwrites the other.
    /// </summary>
    public class Parser
    {

        /// <summary>
        /// collection of caches available
        /// </summary>
        public enum phpCaches { nocache, apc, apcu, eaccelerator, xcache, opcache };

        /// <summary>
        /// apache version for the httpd.conf
        /// </summary>
        private static string apacheversion = "2_2";

        /// <summary>
        /// ConfigurationText to parse
        /// </summary>
        private string ConfigurationText { get; set; }

        /// <summary>
        /// Location of apache conf file
        /// </summary>
        private string apacheConf { get; set; }

        /// <summary>
        /// Location of mysql conf file
        /// </summary>
        private string mysqlConf { get; set; }

        /// <summary>
        /// Location of Php conf file
        /// </summary>
        private string phpConf { get; set; }

        /// <summary>
        /// Location of Php conf file
        /// </summary>
        private string phpConfMax { get; set; }
        
        /// <summary>
        /// Full path of the Nginx configuration, built from the base MAMP path and a constant in
        /// both constructors.
        /// </summary>
        private string NginxConf { get; set; }

        /// <summary>
        /// Full path of the phpMyAdmin config.inc.php; SaveChanges writes phpmyAdminConfText back
        /// to it.
        /// </summary>
        private string phpmyAdminConf { get; set; }
        
        
        /// <summary>
        /// apache configuration file content
        /// </summary>
        private string apacheConfText { get; set; }

        /// <summary>
        /// mysql configuration file content
        /// </summary>
        private string mysqlConfText { get; set; }

        /// <summary>
        /// php configuration file content
        /// </summary>
        private string phpConfText { get; set; }

        /// <summary>
        /// php configuration file content
        /// </summary>
        private string phpConfTextMax { get; set; }
        
        /// <summary>
        /// Nginx text is read only by the getNginx methods; no method in this class assigns it
        /// after construction, so SaveChanges does not write it.
        /// </summary>
        private string NginxConfText { get; set; }

        /// <summary>
        /// phpMyAdmin text; WritemySQLPortToPhpMyAdminConf is the only method here that changes it.
        /// </summary>
        private string phpmyAdminConfText { get; set; }
        /// <summary>
        /// Constructor setting th files locations and setting their content
        /// </summary>
        /// <param name="apachefile"></param>
        /// <param name="mysqlfile"></param>
        public Parser(string apachefile, string mysqlfile)
        {
            this.apacheConf = apachefile;
            this.mysqlConf = mysqlfile;
            this.NginxConf = Settings.GetBaseMampPath() + Constants.nginxConfPath;

            this.apacheConfText = FileManager.LoadTextFromFile(this.apacheConf);
            this.mysqlConfText =  FileManager.LoadTextFromFile(this.mysqlConf);
            this.NginxConfText = FileManager.LoadTextFromFile(this.NginxConf);

            
            // The Apache text has to be loaded before this call, because GetPHPversion reads the
            // LoadModule line from apacheConfText to pick which php.ini to open.
            string version = GetPHPversion();
            // A version equal to the lowest PHP folder selects that folder's php.ini, and any
            // other value selects the highest folder's php.ini. That includes an empty string,
            // which GetPHPversion returns when no php5 LoadModule line matches. Example: if both
            // GetPHPversion and GetPhpMin give php5.4.45, conf\php5.4.45\php.ini under the base
            // MAMP path is used.
            if (version == GetPhpMin())
            {
                this.phpConf = Settings.GetBaseMampPath() + @"conf\" + GetPhpMin() + @"\php.ini";
                this.phpConfText = FileManager.LoadTextFromFile(phpConf);
            }

            else if (version == GetPhpMax())
            {
                // When the Apache version is the highest folder, the highest folder's php.ini is
                // used.
                this.phpConf = Settings.GetBaseMampPath() + @"conf\" + GetPhpMax() + @"\php.ini";
            }
            else
            {
                // Unknown or empty versions also use the highest folder.
                this.phpConf = Settings.GetBaseMampPath() + @"conf\" + GetPhpMax() + @"\php.ini";
            }
            // Every branch above has set phpConf by this point, so this load always reads the
            // php.ini that was chosen.
            this.phpConfText = FileManager.LoadTextFromFile(phpConf);
            // Plain string concatenation with no separator inserted, so the folder constant
            // decides whether a path separator sits before config.inc.php.
            this.phpmyAdminConf = Settings.GetBaseMampPath() + Constants.phpMyAdminFolder + @"config.inc.php";
            this.phpmyAdminConfText = FileManager.LoadTextFromFile(this.phpmyAdminConf);
        }

        /// <summary>
        /// Constructor setting the 3 files locations and setting their content
        /// </summary>
        /// <param name="apachefile"></param>
        /// <param name="mysqlfile"></param>
        /// <param name="phpinifile"></param>
        public Parser(string apachefile, string mysqlfile, string phpinifile)
        {
            // This overload takes the php.ini path from the caller instead of deriving it from the
            // Apache PHP version, so GetPhpMin and GetPhpMax are not consulted. The Nginx and
            // phpMyAdmin paths are still built from the base MAMP path.
            this.apacheConf = apachefile;
            this.mysqlConf = mysqlfile;
            this.phpConf = phpinifile;
            this.NginxConf = Settings.GetBaseMampPath() + Constants.nginxConfPath;

            this.apacheConfText = FileManager.LoadTextFromFile(this.apacheConf);
            this.mysqlConfText = FileManager.LoadTextFromFile(this.mysqlConf);
            this.phpConfText = FileManager.LoadTextFromFile(this.phpConf);
            this.NginxConfText = FileManager.LoadTextFromFile(this.NginxConf);
            this.phpmyAdminConf = Settings.GetBaseMampPath() + Constants.phpMyAdminFolder + @"config.inc.php";
            this.phpmyAdminConfText = FileManager.LoadTextFromFile(this.phpmyAdminConf);
        }
        
        /// <summary>
        /// Save incurrent changes to the configuration files
        /// </summary>
        public void SaveChanges()
        {
            //Save apache configuration file content

            FileManager.SaveTextToFile(this.apacheConf, this.apacheConfText,null);

            //Save mysql configuration file content
            FileManager.SaveTextToFile(this.mysqlConf,  this.mysqlConfText,null);
                       
            //Save php configuration file content
            FileManager.SaveTextToFile(this.phpConf,  this.phpConfText,null);

            // The phpMyAdmin file is written last. The Nginx text is not saved here, since nothing
            // in this class changes it.
            FileManager.SaveTextToFile(this.phpmyAdminConf,  this.phpmyAdminConfText,null);
        }

        /// <summary>
        /// Returns a PHP folder name taken from the dictionary PHPVersionsFromDirectory(false)
        /// builds, keyed by a numeric version. First and Last follow that dictionary's enumeration
        /// order, and First throws InvalidOperationException if no folders are found. On Vista or
        /// newer, the last key is truncated to an int, and the last entry whose key falls in the
        /// range from that value minus one up to it replaces the first entry. Example: keys 5.6,
        /// 6.1 and 7.0 give topValue 7 and bottomValue 6, so 6.1 is chosen. With keys 5.4 and 5.6,
        /// the range is 4 up to 5, nothing matches, and the first entry stays.
        /// </summary>
        public string GetPhpMin()
        {
            Dictionary<double, string> dict_folderName = FileManager.PHPVersionsFromDirectory(false);
            KeyValuePair<double, string> FolderNameAndPhpVersion = dict_folderName.First();

            if (SytemInformation.GetOSDetails().VistaOrNewer)
            {
                var highestVersion = dict_folderName.Last();
                // The cast truncates toward zero: 7.0 becomes 7 and 5.6 becomes 5.
                int topValue = (int)highestVersion.Key;
                int bottomValue = topValue - 1;
                //if listed folders are only on the same version, ex PHP 5.0, get the value (currently only 5.[0-6])
                foreach (var item in dict_folderName)
                {
                    // The lower bound is inclusive and the upper bound exclusive, so a key equal
                    // to topValue is never picked. Later matches overwrite earlier ones.
                    if (item.Key >= bottomValue && item.Key < topValue)
                        FolderNameAndPhpVersion = item;
                }
            }
            return FolderNameAndPhpVersion.Value;
        }
        /// <summary>
        /// Returns the value of the first entry that PHPVersionsFromDirectory(true) yields. It
        /// throws InvalidOperationException when the dictionary is empty.
        /// </summary>
        public string GetPhpMax()
        {
            Dictionary<double, string> dict_folderName = FileManager.PHPVersionsFromDirectory(true);
            KeyValuePair<double, string> FolderNameAndPhpVersion = dict_folderName.First();

            return FolderNameAndPhpVersion.Value;
        }

        /// <summary>
        /// Strips the leading "php" from a folder name, so "php5.6.30" becomes "5.6.30" and "php"
        /// alone becomes an empty string. The prefix check is case-sensitive, so "PHP5.6.30"
        /// throws.
        /// </summary>
        public string GetPHPShortName(string phpName)
        {
            //check if name is valid
            if(phpName.StartsWith("php"))
            {
                return phpName.Substring(3, phpName.Length - 3);
            }
            throw new Exception("Php file name could not be extracted from provided name.");
        }

        /// <summary>
        /// True when the Apache ServerRoot begins with the base MAMP path, compared without regard
        /// to letter case. The comparison is purely textual, so both paths must use the same
        /// separator style to match.
        /// </summary>
        public bool IsCurrentMAMPPathValid()
        {
            string serverrootpath = this.GetServerRootFromConf();
            if (serverrootpath.ToUpper().StartsWith(Settings.GetBaseMampPath().ToUpper()))
                return true;
            return false;
        }

        /// <summary>
        /// Get the port that is on the conf file
        /// </summary>
        /// <returns></returns>
        public string getApachePortFromConf()
        {
            // The leading [\r\n] means a Listen directive is only seen at the start of a line
            // after a line break, so one on the very first line of the file is not found. Only the
            // first match is used.
            Match m = Regex.Match(this.apacheConfText, @"[\r\n]Listen +([0-9]+)");
            if(m.Success)
            {
                // The match text starts with the line break and "Listen", so the first digit run
                // in it is the port.
                Match m2 = Regex.Match(m.Value,@"(\d+)");
                if (m2.Success)
                {
                    try
                    {
                        // Parsing and re-printing normalises the number, so "Listen 08080" yields
                        // "8080". A value too large for int throws OverflowException, which is
                        // caught so the method falls through and returns an empty string.
                        int porttmp = int.Parse(m2.Value);
                        return porttmp.ToString();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Get the mysql port from the configuration file
        /// </summary>
        /// <returns></returns>
        public string GetMySQLPortFromConf()
        {
            // The whitespace between "port" and "=" in this pattern must match the file exactly.
            // writeMySQLPortToConf writes the same sequence, so a port it writes can be read back
            // here.
            Match m = Regex.Match(this.mysqlConfText, @"[\r\n]port		= +([0-9]+)");
            if(m.Success)
            {
                Match m2 = Regex.Match(m.Value, @"(\d+)");
                if (m2.Success)
                {
                    try
                    {
                        int porttmp = int.Parse(m2.Value);
                        return porttmp.ToString();
                    }
                    catch (Exception)
                    {
                    }
                }

            }
            return string.Empty;
        }

        public string GetMySQLDataDirFromConf()
        {
            string pattern_exp = "datadir = ";
            // Finds the first "datadir = " anywhere in the text, with no line-start anchor. The .
            // stops at \n but matches \r, which is why \r is stripped below.
            Match m = Regex.Match(this.mysqlConfText, pattern_exp + ".*");
            if (m.Success)
            {
                string value = m.Value;
                value = value.Replace(pattern_exp, string.Empty);
                // All spaces are removed, including any inside the path, so "datadir =
                // C:/MAMP/db/mysql\r" returns "C:/MAMP/db/mysql".
                value = value.Replace(" ", string.Empty);
                value = value.Replace("\r", string.Empty);
                value = value.Replace("\n", string.Empty);
                return value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Uses the first ErrorLog directive with a quoted path and converts the new path to
        /// forward slashes. It then replaces every occurrence of the old path string anywhere in
        /// the Apache text, not just inside that directive.
        /// </summary>
        public void WriteErrorLogPathToConf(string root)
        {
            root = FileManager.ChangeBackSlashToSlash(root);
            string pattern_exp = @"ErrorLog \""([^\""]+)\""";
            Match m = Regex.Match(this.apacheConfText, pattern_exp);
            if (m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\\\"[^\\\"]*\\\"");
                if (m2.Success)
                {
                    string oldPath = m2.Value.Replace("\"", "");
                    this.apacheConfText = this.apacheConfText.Replace(oldPath, root);
                }
            }
        }

        /// <summary>
        /// Same approach as WriteErrorLogPathToConf, based on the first quoted CustomLog directive,
        /// but root is inserted exactly as passed, without slash conversion.
        /// </summary>
        public void WriteCustomLogPathToConf(string root)
        {
            string pattern_exp = @"CustomLog \""([^\""]+)\""";
            Match m = Regex.Match(this.apacheConfText, pattern_exp);
            if (m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\\\"[^\\\"]*\\\"");
                if (m2.Success)
                {
                    string oldPath = m2.Value.Replace("\"", "");
                    this.apacheConfText = this.apacheConfText.Replace(oldPath, root);
                }
            }
        }

        /// <summary>
        /// Get the php version from the configuration
        /// </summary>
        /// <returns></returns>
        public string GetPHPversion()
        {
            // The lookbehind and lookahead keep only the directory between LoadModule php5_module
            // " and \php5apache plus apacheversion plus .dll", so only php5_module lines for that
            // Apache version are recognised.
            Match m = Regex.Match(this.apacheConfText, @"(?<=LoadModule php5_module \"").*(?=\\php5apache" + apacheversion + ".dll\")");
            if (m.Success)
            {
                // The dots in this pattern are unescaped and match any character. From a module
                // directory ending in \php\php5.6.30, it extracts "php5.6.30", which is the
                // folder-name form that GetPhpMin and GetPhpMax return.
                Match m2 = Regex.Match(m.Value, @"php[56].[0123456789].[0123456789]+");
                if (m2.Success)
                {
                    return m2.Value;
                }

            }
            return string.Empty;
        }

        public string GetPHPIniDirFromConf()
        {
            // The following getters share one two-step approach. The first regex finds the
            // directive, requiring a line break before it for PHPIniDir, DocumentRoot and
            // ServerRoot. The second regex takes the first quoted string from that match, and the
            // quotes are stripped.
            string pattern_exp = @"[\r\n]+PHPIniDir \""([^\""]+)\""";
            Match m = Regex.Match(this.apacheConfText, pattern_exp);
            if (m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\\\"[^\\\"]*\\\"");
                if (m2.Success)
                {
                    return m2.Value.Replace("\"", "");
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Get the DocumentRoot from the configuration
        /// </summary>
        /// <returns></returns>
        public string getDocumentRootFromConf()
        {
            // Returns the path from the first DocumentRoot line, or an empty string when that line
            // is absent or unquoted.
            string pattern_exp = @"[\r\n]+DocumentRoot \""([^\""]+)\""";
            Match m = Regex.Match(this.apacheConfText, pattern_exp);
            if (m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\\\"[^\\\"]*\\\"");
                if (m2.Success)
                {
                    return m2.Value.Replace("\"", "");
                }
            }
            return string.Empty;
        }

        public string GetServerRootFromConf()
        {
            // Also read by IsCurrentMAMPPathValid; an empty result there makes the prefix test
            // depend only on the base path.
            string pattern_exp = @"[\r\n]+ServerRoot \""([^\""]+)\""";
            Match m = Regex.Match(this.apacheConfText, pattern_exp);
            if (m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\\\"[^\\\"]*\\\"");
                if (m2.Success)
                {
                    return m2.Value.Replace("\"", "");
                }
            }
            return string.Empty;
        }
        

        public string GetCustomLogFromConf()
        {
            // Unlike the three getters above, no line break is required, so the first CustomLog
            // text anywhere in the file counts.
            string pattern_exp = @"CustomLog \""([^\""]+)\""";
            Match m = Regex.Match(this.apacheConfText, pattern_exp);
            if (m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\\\"[^\\\"]*\\\"");
                if (m2.Success)
                {
                    return m2.Value.Replace("\"", "");
                }
            }
            return string.Empty;
        }

        public string GetScriptAliasFromConf()
        {
            // Only a ScriptAlias for exactly /cgi-bin/ followed by a single space and a quoted
            // path is matched.
            string pattern_exp = @"ScriptAlias /cgi-bin/ \""([^\""]+)\""";
            Match m = Regex.Match(this.apacheConfText, pattern_exp);
            if (m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\\\"[^\\\"]*\\\"");
                if (m2.Success)
                {
                    return m2.Value.Replace("\"", "");
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Get the php cache version
        /// </summary>
        /// <returns></returns>
        public phpCaches GetCacheversion()
        {
            // Checks run in a fixed order and the first hit wins, so if two caches are enabled,
            // the earlier one in this list is reported. The lookbehind needs a line break directly
            // before "extension=", so a line commented out with ';' is not counted. The "apc"
            // check does not match php_apcu.dll, because the lookahead needs one character
            // followed by "dll" right after "apc".
            Match m = Regex.Match(this.phpConfText, "(?<=[\\r\\n]extension=php_)apc(?=.dll)");
            if (m.Success)
                return phpCaches.apc;

            
            m = Regex.Match(this.phpConfText, "(?<=[\\r\\n]extension=php_)apcu(?=.dll)");
            if (m.Success)
                return phpCaches.apcu;

            m = Regex.Match(this.phpConfText, "(?<=[\\r\\n]extension=php_)eaccelerator(?=.dll)");
            if (m.Success)
                return phpCaches.eaccelerator;

            m = Regex.Match(this.phpConfText, "(?<=[\\r\\n]extension=php_)xcache(?=.dll)");
            if (m.Success)
                return phpCaches.xcache;

            // Opcache is looked for on a zend_extension line rather than an extension line.
            m = Regex.Match(this.phpConfText, "(?<=[\\r\\n]zend_extension=php_)opcache(?=.dll)");
            if (m.Success)
                return phpCaches.opcache;
            return phpCaches.nocache;
        }

        /// <summary>
        /// Uses the same patterns and order as GetCacheversion, returning the name as text and an
        /// empty string for none. The names match the ones writeCacheToPHPIni accepts.
        /// </summary>
        public string GetCacheName()
        {
            Match m = Regex.Match(this.phpConfText, "(?<=[\\r\\n]extension=php_)apc(?=.dll)");
            if (m.Success)
                return "apc";


            m = Regex.Match(this.phpConfText, "(?<=[\\r\\n]extension=php_)apcu(?=.dll)");
            if (m.Success)
                return "apcu";

            m = Regex.Match(this.phpConfText, "(?<=[\\r\\n]extension=php_)eaccelerator(?=.dll)");
            if (m.Success)
                return "eaccelerator";

            m = Regex.Match(this.phpConfText, "(?<=[\\r\\n]extension=php_)xcache(?=.dll)");
            if (m.Success)
                return "xcache";

            m = Regex.Match(this.phpConfText, "(?<=[\\r\\n]zend_extension=php_)opcache(?=.dll)");
            if (m.Success)
                return "opcache";
          
            return string.Empty;
        }

        public string GetPythonLibPath()
        {
            // Returns everything between the opening quote and the last quote on the first
            // WSGIPythonPath line, because .* is greedy and stops only at a line end.
            Match m = Regex.Match(this.apacheConfText, @"(?<=WSGIPythonPath \"").*(?=\"")");
            if (m.Success) return m.Value;
            return string.Empty;
        }
        public string GetPythonHomePath()
        {
            Match m = Regex.Match(this.apacheConfText, @"(?<=WSGIPythonHome \"").*(?=\"")");
            if (m.Success) return m.Value;
            return string.Empty;
        }

        public string getNginxDocumentRoot()
        {
            // The constant is inserted as regex text without escaping, so any metacharacters in it
            // act as pattern syntax. [^]]+ excludes only ']', so the match can cross line breaks,
            // and greedy matching reaches the last quote-semicolon pair before a ']' is met.
            string pattern_exp = Constants.NginxDocRootText + "\"([^]]+)\";";
            Match m = Regex.Match(this.NginxConfText, pattern_exp);
            if(m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\"[^]]*\"");
                if (m2.Success)
                {
                    return m2.Value.Replace("\"", string.Empty);
                }
            }
            return string.Empty;
        }

        public int getNginxListenPort()
        {
            // Unlike the Apache getters, this throws when no match is found. The text left after
            // removing the prefix, "default_server;" and spaces must be digits only, or int.Parse
            // throws FormatException, for example when a tab or line break remains.
            string pattern_exp = Constants.NginxPortListen + @"([^]]+)default_server;";
            Match m = Regex.Match(this.NginxConfText, pattern_exp);
            if (m.Success)
            {
                string port = m.Value.Replace(Constants.NginxPortListen, string.Empty);
                port = port.Replace("default_server;", string.Empty);
                port = port.Replace(" ", string.Empty);
                return int.Parse(port);
            }
            throw new Exception("Port number was not correct in config file.");
        }

        public string getNginxPIDPath()
        {
            // Returns the whole matched text, including the directive prefix, not just the path;
            // the other log getters below do the same.
            string pattern_exp = Constants.NginxPidPath + @"([^]]+).pid;";
            Match m = Regex.Match(this.NginxConfText, pattern_exp);
            if(m.Success)
            {
                return m.Value;
            }
            return string.Empty;
        }

        public string getNginxAccessLog()
        {
            // The match ends at the first nginx_access.log; that is reachable without crossing a
            // ']'.
            string pattern_exp = Constants.NginxAccessLogPath + @"([^]]+)nginx_access.log;";
            Match m = Regex.Match(this.NginxConfText, pattern_exp);
            if(m.Success)
            {
                return m.Value;
            }
            return string.Empty;
        }

        public string getNginxErrorLog()
        {
            // Same shape as the access log getter, ending at nginx_error.log;.
            string pattern_exp = Constants.NginxErrorLogPath + @"([^]]+)nginx_error.log;";
            Match m = Regex.Match(this.NginxConfText, pattern_exp);
            if (m.Success)
            {
                return m.Value;
            }
            return string.Empty;
        }


        public ICollection<string> getNginxAliasDocRoots()
        {
            ICollection<string> alias_coll = new List<string>();

            // [^bin;] is a character class, not the word "bin". The text between the prefix and
            // the closing "bin;" may contain none of the letters b, i or n, nor a semicolon. Each
            // match is added with its prefix included.
            string pattern_exp = Constants.NginxAliasDocRootPath + @"[^bin;]*bin;";

            MatchCollection mCol = Regex.Matches(this.NginxConfText,pattern_exp);
            foreach (Match match in mCol)
            {
                try
                {
                    alias_coll.Add(match.Value);
                }
                catch (Exception)
                {
                    //just skip adding, no need for else
                }
            }

            return alias_coll;
        }

        public ICollection<string> getNginxPHPCGIPaths()
        {
            ICollection<string> alias_coll = new List<string>();
            
            // Each match runs from the prefix to the first semicolon, inclusive. Every such
            // occurrence in the Nginx text is collected in order.
            string pattern_exp = Constants.NginxPHPCGIPath + @"[^;]*;";
            
            MatchCollection mCol = Regex.Matches(this.NginxConfText, pattern_exp);
            foreach (Match match in mCol)
            {
                try
                {
                    alias_coll.Add(match.Value);
                }
                catch (Exception)
                {
                    //just skip adding, no need for else
                }
            }

            return alias_coll;
        }

        /// <summary>
        /// Rewrites the first DocumentRoot line together with any run of line breaks before it, so
        /// several blank lines before the directive collapse into one \r\n. Example:
        /// "\n\nDocumentRoot \"C:/MAMP/htdocs\"" becomes "\r\nDocumentRoot \"D:/www\"". A
        /// &lt;Directory&gt; header naming the old path is switched to the new path too. The method
        /// returns true whenever the directive is found.
        /// </summary>
        public bool writeDocumentRootToConf(string newdocroot)
        {
            string pattern_exp = @"[\r\n]+DocumentRoot \""([^\""]+)\""";
            Match m = Regex.Match(this.apacheConfText, pattern_exp);
            if (m.Success)
            {
                string oldPath = string.Empty;
                Match m2 = Regex.Match(m.Value, "\\\"[^\\\"]*\\\"");
                if (m2.Success)
                {
                    oldPath = m2.Value.Replace("\"", "");
                    // string.Replace changes every identical occurrence of the matched text, not
                    // only the first.
                    this.apacheConfText = this.apacheConfText.Replace(m.Value, "\r\nDocumentRoot \"" + newdocroot + "\"");
                    this.apacheConfText = this.apacheConfText.Replace("<Directory \"" + oldPath + "\">", "<Directory \"" + newdocroot + "\">");
                }
                return true;
            }
            return false;
        }

        public bool WriteServerRootToConf(string root)
        {
            // The matched text, including any preceding line breaks, is swapped for a single \r\n
            // plus the new ServerRoot line. The path is inserted as given and the method returns
            // true when the directive exists.
            string pattern_exp = @"[\r\n]+ServerRoot \""([^\""]+)\""";
            Match m = Regex.Match(this.apacheConfText, pattern_exp);
            if (m.Success)
            {
                string oldPath = string.Empty;
                Match m2 = Regex.Match(m.Value, "\\\"[^\\\"]*\\\"");
                if (m2.Success)
                {
                    oldPath = m2.Value.Replace("\"", "");
                }
                this.apacheConfText = this.apacheConfText.Replace(m.Value, "\r\nServerRoot \"" + root + "\"");
                return true;
            }
            return false;
        }

        public bool writeApachePortToConf(int port)
        {
            // In a CRLF file the match starts at the \n, since \r is not followed by "Listen".
            // Replacing with "\nListen " therefore keeps the \r before it: "\r\nListen 80" becomes
            // "\r\nListen 8080".
            Match m = Regex.Match(this.apacheConfText, @"[\r\n]Listen +([0-9]+)");
            if (m.Success)
            {
                this.apacheConfText = this.apacheConfText.Replace(m.Value, "\nListen " + port.ToString());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as the int overload, but newport is inserted verbatim without checking that it is
        /// numeric.
        /// </summary>
        public bool writeApachePortToConf(string newport)
        {
            string pattern_exp = @"[\r\n]Listen +([0-9]+)";
            Match m = Regex.Match(this.apacheConfText, pattern_exp);
            if (m.Success)
            {
                this.apacheConfText = this.apacheConfText.Replace(m.Value, "\nListen " + newport);
                return true;
            }
            return false;
        }

        public bool WritePHPErrorLogToConf(string root)
        {
            root = FileManager.ChangeBackSlashToSlash(root);
            // Only a quoted error_log value is matched, and the new path is converted to forward
            // slashes first. The line is rewritten as \r\n plus the new directive, and true is
            // returned whenever the directive is found.
            string pattern_exp = @"[\r\n]+error_log = \""([^\""]+)\""";
            Match m = Regex.Match(this.phpConfText, pattern_exp);
            if (m.Success)
            {
                string oldPath = string.Empty;
                Match m2 = Regex.Match(m.Value, "\\\"[^\\\"]*\\\"");
                if (m2.Success)
                {
                    oldPath = m2.Value.Replace("\"", "");
                    this.phpConfText = this.phpConfText.Replace(m.Value, "\r\nerror_log = \"" + root + "\"");
                }
                return true;
            }
            return false;
        }

        public bool WritePHPExtensionDirToConf(string root)
        {
            // Same rewrite as WritePHPErrorLogToConf for a quoted extension_dir, but the path is
            // written without slash conversion.
            string pattern_exp = @"[\r\n]+extension_dir = \""([^\""]+)\""";
            Match m = Regex.Match(this.phpConfText, pattern_exp);
            if (m.Success)
            {
                string oldPath = string.Empty;
                Match m2 = Regex.Match(m.Value, "\\\"[^\\\"]*\\\"");
                if (m2.Success)
                {
                    oldPath = m2.Value.Replace("\"", "");
                    this.phpConfText = this.phpConfText.Replace(m.Value, "\r\nextension_dir = \"" + root + "\"");
                }
                return true;
            }
            return false;
        }

        public bool WritePHPSessionSavePathToConf(string root)
        {
            // This pattern has no spaces around '=', so a line written as session.save_path =
            // "..." is not matched and false is returned.
            string pattern_exp = @"[\r\n]+session.save_path=\""([^\""]+)\""";
            Match m = Regex.Match(this.phpConfText, pattern_exp);
            if (m.Success)
            {
                string oldPath = string.Empty;
                Match m2 = Regex.Match(m.Value, "\\\"[^\\\"]*\\\"");
                if (m2.Success)
                {
                    oldPath = m2.Value.Replace("\"", "");
                    this.phpConfText = this.phpConfText.Replace(m.Value, "\r\nsession.save_path=\"" + root + "\"");
                }
                return true;
            }
            return false;
        }

        public bool WriteMySQLBaseDirToConf(string root)
        {
            root = FileManager.ChangeBackSlashToSlash(root);
            // Takes the rest of the line after the first "basedir = " anywhere in the text and
            // replaces that matched text with the new value in forward-slash form. Returns false
            // when no such line exists.
            string pattern_exp = @"basedir = .*";
            Match m = Regex.Match(this.mysqlConfText, pattern_exp);
            if (m.Success)
            {
                this.mysqlConfText = this.mysqlConfText.Replace(m.Value, "basedir = " + root);
                return true;
            }
            return false;
        }

        public bool WriteMySQLDataDirToConf(string root)
        {
            root = FileManager.ChangeBackSlashToSlash(root);
            // Same rewrite as the basedir method, for the first datadir line;
            // GetMySQLDataDirFromConf reads this line back.
            string pattern_exp = @"datadir = .*";
            Match m = Regex.Match(this.mysqlConfText, pattern_exp);
            if (m.Success)
            {
                this.mysqlConfText = this.mysqlConfText.Replace(m.Value, "datadir = " + root);
                return true;
            }
            return false;
        }

        public bool WriteMySQLLogErrorToConf(string root)
        {
            root = FileManager.ChangeBackSlashToSlash(root);
            // Finds the first log-error= entry and replaces it, with the new path in forward-slash
            // form; the replacement text begins with \r\n.
            string pattern_exp = @"log-error=.*";
            Match m = Regex.Match(this.mysqlConfText, pattern_exp);
            if (m.Success)
            {
                this.mysqlConfText = this.mysqlConfText.Replace(m.Value, "\r\nlog-error=" + root);
                return true;
            }
            return false;
        }

        public void writeMySQLPortToConf(int port)
        {
            // Returns nothing, so a file without a matching port line is left unchanged without
            // any signal to the caller.
            Match m = Regex.Match(this.mysqlConfText, @"[\r\n]port		= +([0-9]+)");
            if (m.Success)
            {
                // Uses the same whitespace as the read pattern and starts with \n, so a preceding
                // \r in a CRLF file is kept.
                this.mysqlConfText = this.mysqlConfText.Replace(m.Value, "\nport		= " + port.ToString());
            }
        }

        /// <summary>
        /// phpver is expected in the folder-name form GetPHPversion returns, such as php5.6.30. The
        /// current directive is rebuilt exactly from the captured directory and replaced with one
        /// pointing at bin\php\phpver under the base MAMP path. The module name and DLL name stay
        /// the php5 and apacheversion ones.
        /// </summary>
        public void writePHPVersion(string phpver)
        {
            Match m = Regex.Match(this.apacheConfText, @"(?<=LoadModule php5_module \"").*(?=\\php5apache" + apacheversion + ".dll\")");
            if (m.Success)
            {
                string currentconfigstring = "LoadModule php5_module \"" + m.Value + "\\php5apache" + apacheversion + ".dll\"";
                string nextconfigstring = "LoadModule php5_module \"" + Settings.GetBaseMampPath() + @"bin\php\" + phpver + "\\php5apache" + apacheversion + ".dll\"";

                Match m2 = Regex.Match(m.Value, @"php[56].[0123456789].[0123456789]+");
                // The replacement only happens when the current module directory contains a
                // recognisable version folder.
                if (m2.Success)
                {
                    this.apacheConfText = this.apacheConfText.Replace(currentconfigstring, nextconfigstring);
                }
            }
        }

        /// <summary>
        /// The new PHPIniDir points at conf\phpver\php.ini under the base MAMP path, the same
        /// layout the two-argument constructor reads php.ini from.
        /// </summary>
        public void writePHPIniDir(string phpver)
        {
            string pattern_exp = @"[\r\n]+PHPIniDir \""([^\""]+)\""";
            Match m = Regex.Match(this.apacheConfText, pattern_exp);
            if (m.Success)
            {
                string nextconfigstring = "PHPIniDir \"" + Settings.GetBaseMampPath() + @"conf\" + phpver + "\\php.ini\"";
                Match m2 = Regex.Match(m.Value, "\\\"[^\\\"]*\\\"");
                if (m2.Success)
                {
                    // Rebuilds the current directive from its quoted value so that only PHPIniDir
                    // text with that exact path is replaced.
                    string currentconfigstring = "PHPIniDir " + m2.Value;
                    this.apacheConfText = this.apacheConfText.Replace(currentconfigstring, nextconfigstring);
                }
            }
        }

        /// <summary>
        /// The name is matched case-insensitively, and any unrecognised name maps to nocache, which
        /// comments out all five caches. A null name throws on ToLower.
        /// </summary>
        public void writeCacheToPHPIni(string caheName)
        {
            phpCaches currentCache = phpCaches.nocache;
            if (caheName.ToLower() == "apc")
                currentCache = phpCaches.apc;
            else if (caheName.ToLower() == "apcu")
                currentCache = phpCaches.apcu;
            else if (caheName.ToLower() == "eaccelerator")
                currentCache = phpCaches.eaccelerator;
            else if (caheName.ToLower() == "xcache")
                currentCache = phpCaches.xcache;
            else if (caheName.ToLower() == "opcache")
                currentCache = phpCaches.opcache;


            // The chosen cache is enabled by dropping its leading ';'. Each other cache is
            // commented out only when no commented copy is present yet. Without that Contains
            // guard, replacing "extension=php_apc.dll" inside ";extension=php_apc.dll" would
            // produce ";;extension=php_apc.dll". As a result, if a file has both a commented and
            // an uncommented line for the same cache, the uncommented one stays active.
            if (currentCache == phpCaches.apc)
            {
                this.phpConfText = this.phpConfText.Replace(";extension=php_apc.dll", "extension=php_apc.dll");
                if (this.phpConfText.Contains(";extension=php_apcu.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("extension=php_apcu.dll", ";extension=php_apcu.dll");
                if (this.phpConfText.Contains(";extension=php_eaccelerator.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("extension=php_eaccelerator.dll", ";extension=php_eaccelerator.dll");
                if (this.phpConfText.Contains(";extension=php_xcache.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("extension=php_xcache.dll", ";extension=php_xcache.dll");
                if (this.phpConfText.Contains(";zend_extension=php_opcache.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("zend_extension=php_opcache.dll", ";zend_extension=php_opcache.dll");

            }
            else if (currentCache == phpCaches.apcu)
            {
                this.phpConfText = this.phpConfText.Replace(";extension=php_apcu.dll", "extension=php_apcu.dll");
                if (this.phpConfText.Contains(";extension=php_apc.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("extension=php_apc.dll", ";extension=php_apc.dll");
                if (this.phpConfText.Contains(";extension=php_eaccelerator.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("extension=php_eaccelerator.dll", ";extension=php_eaccelerator.dll");
                if (this.phpConfText.Contains(";extension=php_xcache.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("extension=php_xcache.dll", ";extension=php_xcache.dll");
                if (this.phpConfText.Contains(";zend_extension=php_opcache.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("zend_extension=php_opcache.dll", ";zend_extension=php_opcache.dll");
            }
            else if (currentCache == phpCaches.eaccelerator)
            {
                this.phpConfText = this.phpConfText.Replace(";extension=php_eaccelerator.dll", "extension=php_eaccelerator.dll");
                if (this.phpConfText.Contains(";extension=php_apc.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("extension=php_apc.dll", ";extension=php_apc.dll");
                if (this.phpConfText.Contains(";extension=php_apcu.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("extension=php_apcu.dll", ";extension=php_apcu.dll");
                if (this.phpConfText.Contains(";extension=php_xcache.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("extension=php_xcache.dll", ";extension=php_xcache.dll");
                if (this.phpConfText.Contains(";zend_extension=php_opcache.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("zend_extension=php_opcache.dll", ";zend_extension=php_opcache.dll");
            }
            else if (currentCache == phpCaches.xcache)
            {
                this.phpConfText = this.phpConfText.Replace(";extension=php_xcache.dll", "extension=php_xcache.dll");
                if (this.phpConfText.Contains(";extension=php_apc.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("extension=php_apc.dll", ";extension=php_apc.dll");
                if (this.phpConfText.Contains(";extension=php_apcu.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("extension=php_apcu.dll", ";extension=php_apcu.dll");
                if (this.phpConfText.Contains(";extension=php_eaccelerator.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("extension=php_eaccelerator.dll", ";extension=php_eaccelerator.dll");
                if (this.phpConfText.Contains(";zend_extension=php_opcache.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("zend_extension=php_opcache.dll", ";zend_extension=php_opcache.dll");
            }
            else if (currentCache == phpCaches.opcache)
            {
                this.phpConfText = this.phpConfText.Replace(";zend_extension=php_opcache.dll", "zend_extension=php_opcache.dll");
                if (this.phpConfText.Contains(";extension=php_apc.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("extension=php_apc.dll", ";extension=php_apc.dll");
                if (this.phpConfText.Contains(";extension=php_apcu.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("extension=php_apcu.dll", ";extension=php_apcu.dll");
                if (this.phpConfText.Contains(";extension=php_eaccelerator.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("extension=php_eaccelerator.dll", ";extension=php_eaccelerator.dll");
                if (this.phpConfText.Contains(";extension=php_xcache.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("extension=php_xcache.dll", ";extension=php_xcache.dll");
            }
            else
            {
                // The nocache branch only comments lines out and never enables any of them.
                if (this.phpConfText.Contains(";extension=php_apc.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("extension=php_apc.dll", ";extension=php_apc.dll");
                if (this.phpConfText.Contains(";extension=php_apcu.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("extension=php_apcu.dll", ";extension=php_apcu.dll");
                if (this.phpConfText.Contains(";extension=php_eaccelerator.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("extension=php_eaccelerator.dll", ";extension=php_eaccelerator.dll");
                if (this.phpConfText.Contains(";extension=php_xcache.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("extension=php_xcache.dll", ";extension=php_xcache.dll");
                if (this.phpConfText.Contains(";zend_extension=php_opcache.dll") == false)
                    this.phpConfText = this.phpConfText.Replace("zend_extension=php_opcache.dll", ";zend_extension=php_opcache.dll");
            }
        }

        /// <summary>
        /// Takes the quoted path of the first Alias /MAMP directive and replaces every occurrence
        /// of it anywhere in the Apache text, so a matching &lt;Directory&gt; block moves with it.
        /// The new path is converted to forward slashes.
        /// </summary>
        public void WriteMAMPAliasToConf(string root)
        {
            root = FileManager.ChangeBackSlashToSlash(root);
            string pattern_exp = @"Alias /MAMP \""([^\""]+)\""";
            Match m = Regex.Match(this.apacheConfText, pattern_exp);
            if (m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\\\"[^\\\"]*\\\"");
                if (m2.Success)
                {
                    string oldPath = m2.Value.Replace("\"", "");
                    this.apacheConfText = this.apacheConfText.Replace(oldPath, root);
                    this.apacheConfText = this.apacheConfText.Replace(oldPath, root);
                }
            }
        }

        public void WritePHPMyAdminPathToConf(string root)
        {
            root = FileManager.ChangeBackSlashToSlash(root);
            // Same whole-text path replacement as WriteMAMPAliasToConf, keyed on the Alias
            // /phpMyAdmin directive.
            string pattern_exp = @"Alias /phpMyAdmin \""([^\""]+)\""";
            Match m = Regex.Match(this.apacheConfText, pattern_exp);
            if (m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\\\"[^\\\"]*\\\"");
                if (m2.Success)
                {
                    string oldPath = m2.Value.Replace("\"", "");
                    this.apacheConfText = this.apacheConfText.Replace(oldPath, root);
                    this.apacheConfText = this.apacheConfText.Replace(oldPath, root);
                }
            }
        }

        public void WriteSQLiteManagerPathToConf(string root)
        {
            root = FileManager.ChangeBackSlashToSlash(root);
            // Same whole-text path replacement, keyed on the Alias /SQLiteManager directive.
            string pattern_exp = @"Alias /SQLiteManager \""([^\""]+)\""";
            Match m = Regex.Match(this.apacheConfText, pattern_exp);
            if (m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\\\"[^\\\"]*\\\"");
                if (m2.Success)
                {
                    string oldPath = m2.Value.Replace("\"", "");
                    this.apacheConfText = this.apacheConfText.Replace(oldPath, root);
                    this.apacheConfText = this.apacheConfText.Replace(oldPath, root);
                }
            }
        }

        public void WritephpLiteAdminPathToConf(string root)
        {
            root = FileManager.ChangeBackSlashToSlash(root);
            // Same whole-text path replacement, keyed on the Alias /phpLiteAdmin directive.
            string pattern_exp = @"Alias /phpLiteAdmin \""([^\""]+)\""";
            Match m = Regex.Match(this.apacheConfText, pattern_exp);
            if (m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\\\"[^\\\"]*\\\"");
                if (m2.Success)
                {
                    string oldPath = m2.Value.Replace("\"", "");
                    this.apacheConfText = this.apacheConfText.Replace(oldPath, root);
                    this.apacheConfText = this.apacheConfText.Replace(oldPath, root);
                }
            }
        }

        public bool WritemySQLPortToPhpMyAdminConf(string port)
        {
            // Matches only the exact assignment line, including its trailing // MySQL port
            // comment. The lazy .*? stops at the first quote-semicolon pair.
            string pattern_exp = @"\$cfg\['Servers'\]\[\$i\]\['port'\] = '.*?'; // MySQL port";
            Match m = Regex.Match(this.phpmyAdminConfText, pattern_exp);
            if (m.Success)
            {
                // string.Replace treats "$" literally. With Regex.Replace, the "$cfg" and "$i" in
                // this text would be read as substitution syntax.
                this.phpmyAdminConfText = this.phpmyAdminConfText.Replace(m.Value, "$cfg['Servers'][$i]['port'] = '" + port + "'; // MySQL port");
                return true;
            }
            return false;
        }

        public void writePythonHomePath()
        {
            // The Python folder comes from Settings and is converted to forward slashes before
            // being written.
            string pythonfoldr = FileManager.ChangeBackSlashToSlash(Settings.GetPathToPythonFolder());

            Match m = Regex.Match(this.apacheConfText, @"(?<=WSGIPythonHome \"").*(?=\"")");
            if (m.Success)
            {
                string currentconfigstring = "WSGIPythonHome \"" + m.Value + "\"";
                string nextconfigstring = "WSGIPythonHome \"" + pythonfoldr + "\"";

                // Only text that exactly equals the current directive, including its quotes, is
                // replaced; if the directive is absent nothing changes.
                this.apacheConfText = this.apacheConfText.Replace(currentconfigstring, nextconfigstring);
               
            }
        }

        public void writePythonLibPath()
        {
            // Same rewrite as writePythonHomePath, using the library folder and the WSGIPythonPath
            // directive.
            string pythonlibfoldr = FileManager.ChangeBackSlashToSlash(Settings.GetPathToPythonLibFolder());

            Match m = Regex.Match(this.apacheConfText, @"(?<=WSGIPythonPath \"").*(?=\"")");
            if (m.Success)
            {
                string currentconfigstring = "WSGIPythonPath \"" + m.Value + "\"";
                string nextconfigstring = "WSGIPythonPath \"" + pythonlibfoldr + "\"";

                this.apacheConfText = this.apacheConfText.Replace(currentconfigstring, nextconfigstring);
            }
        }

        public bool DoesPHPVersionSetInConfigExists()
        {
            // Builds bin\php\ plus the version from the Apache LoadModule line. When no version is
            // found, the check is made on the bin\php folder itself.
            string fullphppath = Settings.GetBaseMampPath() + @"bin\php\" + this.GetPHPversion();
            if (FileManager.DoesDirectoryContainFiles(fullphppath))
                return true;
            else
                return false;
        }
    }//end class
}

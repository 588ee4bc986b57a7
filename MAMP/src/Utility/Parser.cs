/*
 * Loads the Apache, MySQL, PHP, nginx and phpMyAdmin configuration files of an install into
 * in-memory strings, reads settings out of them with regular expressions, and rewrites them by
 * string replacement. Both constructors fill in the file paths and load their text. The first
 * constructor also chooses which php.ini to load from the PHP version named in the Apache
 * LoadModule line, so the Apache text has to be loaded before that choice is made. The read and
 * write methods work only on these in-memory strings. Nothing reaches disk until SaveChanges
 * writes all five texts back to their paths.
 */
using MAMP.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace MAMP.Utility
{
    public class Parser
    {
        /// <summary>
        /// Cache extensions that GetCacheversion reports and writeCacheToPHPIni switches between.
        /// nocache is the result when none of the other five is active.
        /// </summary>
        public enum phpCaches { nocache, apc, apcu, eaccelerator, xcache, opcache };
        /// <summary>
        /// Apache version suffix used in the PHP module file name that writePHPVersion builds, for
        /// example "php7apache2_2.dll". It is static, so every instance uses the same value.
        /// </summary>
        private static string apacheversion = "2_2";

        private string ConfigurationText { get; set; }
        /// <summary>
        /// File paths set by the constructors. SaveChanges writes each text property below back to
        /// the path at the same position in this list.
        /// </summary>
        private string apacheConf { get; set; }
        private string mysqlConf { get; set; }
        private string phpConf { get; set; }
        private string phpConfMax { get; set; }
        private string NginxConf { get; set; }
        private string phpmyAdminConf { get; set; }

        /// <summary>
        /// Working copies of the file contents. The read methods search these strings, and the
        /// write methods replace them with new strings. Changes stay in memory until SaveChanges is
        /// called.
        /// </summary>
        private string apacheConfText { get; set; }
        private string mysqlConfText { get; set; }
        private string phpConfText { get; set; }
        private string phpConfTextMax { get; set; }
        private string NginxConfText { get; set; }
        private string phpmyAdminConfText { get; set; }

        /// <summary>
        /// The Apache, MySQL and nginx texts are loaded first, because GetPHPversion reads
        /// apacheConfText to decide which php.ini folder to use.
        /// </summary>
        public Parser(string apachefile, string mysqlfile)
        {
            apacheConf = apachefile;
            mysqlConf = mysqlfile;
            NginxConf = Settings.GetBaseMampPath() + Constants.nginxConfPath;

            SimpleLogger.Add2LogDirectly("Loading conf files.");
            apacheConfText = FileManager.LoadTextFromFile(apacheConf);
            mysqlConfText = FileManager.LoadTextFromFile(mysqlConf);
            NginxConfText = FileManager.LoadTextFromFile(NginxConf);
            SimpleLogger.Add2LogDirectly("apacheConfText: " + TextHelper.GetTextIfAvailable(apacheConfText, 20));
            SimpleLogger.Add2LogDirectly("mysqlConfText: " + TextHelper.GetTextIfAvailable(mysqlConfText, 20));
            SimpleLogger.Add2LogDirectly("mysqlConfText: " + TextHelper.GetTextIfAvailable(NginxConfText, 20));

            SimpleLogger.Add2LogDirectly("GetPHPversion.");
            SimpleLogger.Add2LogDirectly("Apache version set is: " + apacheversion);

            // Holds a value such as "php7.4.33", or an empty string when the Apache text has no
            // matching PHP LoadModule line.
            string phpverFromApache = GetPHPversion();
            SimpleLogger.Add2LogDirectly("phpverFromApache is:" + phpverFromApache);

            SimpleLogger.Add2LogDirectly("GetPhpMin." + GetPhpMin());
            SimpleLogger.Add2LogDirectly("GetPhpMax." + GetPhpMax());

            // If Apache's module version equals GetPhpMin, conf\<min>\php.ini is used. Any other
            // value, including an empty one, selects conf\<max>\php.ini. For example, if the
            // minimum is php5.6.40 and Apache loads php5.6.40, the path ends in
            // conf\php5.6.40\php.ini. GetPhpMin and GetPhpMax rescan the PHP directory on every
            // call.
            if (phpverFromApache == GetPhpMin())
            {
                phpConf = Settings.GetBaseMampPath() + "conf\\" + GetPhpMin() + "\\php.ini";
                phpConfText = FileManager.LoadTextFromFile(phpConf);
            }
            else if (phpverFromApache == GetPhpMax())
            {
                SimpleLogger.Add2LogDirectly("GetPhpMax check.");
                phpConf = Settings.GetBaseMampPath() + "conf\\" + GetPhpMax() + "\\php.ini";
            }
            else
            {
                SimpleLogger.Add2LogDirectly("PHP else check.");
                phpConf = Settings.GetBaseMampPath() + "conf\\" + GetPhpMax() + "\\php.ini";
            }
            SimpleLogger.Add2LogDirectly("LoadTextFromFile from phpConf.");
            // phpConfText is read here for whichever path the branches above selected.
            phpConfText = FileManager.LoadTextFromFile(phpConf);
            // The phpMyAdmin config path always comes from the base path and the folder constant;
            // it is not a constructor argument.
            phpmyAdminConf = Settings.GetBaseMampPath() + Constants.phpMyAdminFolder + "config.inc.php";
            phpmyAdminConfText = FileManager.LoadTextFromFile(phpmyAdminConf);

            SimpleLogger.Add2LogDirectly("apacheConf: " + apacheConf);
            SimpleLogger.Add2LogDirectly("mysqlConf: " + mysqlConf);
            SimpleLogger.Add2LogDirectly("phpConf: " + phpConf);
            SimpleLogger.Add2LogDirectly("phpmyAdminConf: " + phpmyAdminConf);
            SimpleLogger.Add2LogDirectly("NginxConfText: " + NginxConf);
            SimpleLogger.Add2LogDirectly("apacheConfText: " + TextHelper.GetTextIfAvailable(apacheConfText, 20));
            SimpleLogger.Add2LogDirectly("mysqlConfText: " + TextHelper.GetTextIfAvailable(mysqlConfText, 20));
            SimpleLogger.Add2LogDirectly("phpConfText: " + TextHelper.GetTextIfAvailable(phpConfText, 20));
            SimpleLogger.Add2LogDirectly("phpmyAdminConfText: " + TextHelper.GetTextIfAvailable(phpmyAdminConfText, 20));
            SimpleLogger.Add2LogDirectly("NginxConfText: " + TextHelper.GetTextIfAvailable(NginxConfText, 20));
            // Logged last, after mysqlConfText has been loaded, because GetMySQLDataDirFromConf
            // searches that text.
            SimpleLogger.Add2LogDirectly("MySQLDataDir is: " + GetMySQLDataDirFromConf());
        }

        /// <summary>
        /// Takes the php.ini path directly, so the PHP version lookup and the logging done by the
        /// first constructor are skipped. The Apache, MySQL, nginx and phpMyAdmin files load the
        /// same way as in the first constructor.
        /// </summary>
        public Parser(string apachefile, string mysqlfile, string phpinifile)
        {
            apacheConf = apachefile;
            mysqlConf = mysqlfile;
            phpConf = phpinifile;
            NginxConf = Settings.GetBaseMampPath() + Constants.nginxConfPath;

            apacheConfText = FileManager.LoadTextFromFile(apacheConf);
            mysqlConfText = FileManager.LoadTextFromFile(mysqlConf);
            phpConfText = FileManager.LoadTextFromFile(phpConf);
            NginxConfText = FileManager.LoadTextFromFile(NginxConf);


            phpmyAdminConf = Settings.GetBaseMampPath() + Constants.phpMyAdminFolder + "config.inc.php";
            phpmyAdminConfText = FileManager.LoadTextFromFile(phpmyAdminConf);
        }

        /// <summary>
        /// Overwrites each of the five files with its current in-memory text, including files that
        /// no write method touched. Edits made after this call need another SaveChanges to persist.
        /// </summary>
        public void SaveChanges()
        {
            FileManager.SaveTextToFile(apacheConf, apacheConfText, null);
            FileManager.SaveTextToFile(mysqlConf, mysqlConfText, null);
            FileManager.SaveTextToFile(phpConf, phpConfText, null);
            FileManager.SaveTextToFile(NginxConf, NginxConfText, null);
            FileManager.SaveTextToFile(phpmyAdminConf, phpmyAdminConfText, null);
        }

        /// <summary>
        /// Starts from the first entry returned by PHPVersionsFromDirectory(false). On Vista or
        /// newer it instead walks the entries backwards from the last one and picks the first key
        /// whose value is below the integer part of the last key. For example, with keys 5.6, 7.0
        /// and 7.4, highVal is 7: 7.4 and 7.0 are skipped and 5.6 is returned. If no key is lower,
        /// the first entry is kept. The result depends on the order in which the dictionary
        /// enumerates its entries.
        /// </summary>
        public string GetPhpMin()
        {
            Dictionary<double, string> dicVersions = FileManager.PHPVersionsFromDirectory(false);

            // First() throws InvalidOperationException when no PHP versions are found.
            KeyValuePair<double, string> resVersion = dicVersions.First();
            if (SytemInformation.GetOSDetails().VistaOrNewer == true)
            {
                KeyValuePair<double, string> greatestVersion = dicVersions.Last();
                // The cast truncates the key, so 7.4 becomes 7. This compares major versions only.
                int highVal = (int)greatestVersion.Key;
                foreach (KeyValuePair<double, string> childitem in dicVersions.Reverse())
                {
                    if (childitem.Key < highVal)
                    {
                        resVersion = childitem;
                        break;
                    }
                }
            }
            return resVersion.Value;
        }

        /// <summary>
        /// Returns the value of the first entry produced when the flag is true. An empty result
        /// makes First() throw InvalidOperationException.
        /// </summary>
        public string GetPhpMax()
        {
            Dictionary<double, string> dicVersions = FileManager.PHPVersionsFromDirectory(true);
            KeyValuePair<double, string> resVersion = dicVersions.First();
            return resVersion.Value;
        }

        /// <summary>
        ///  Go through all possible PHP versions, confirm if php.ini
        ///  file exists for them. If it does not, create it.
        /// </summary>
        public bool ConfirmPHPDirectoriesAndConfigurationsExist()
        {
            // For each PHP version folder name, such as "php7.4.33", checks
            // <base>conf\php7.4.33\php.ini. Existing files are never overwritten. Only missing
            // ones are created from the embedded default template. Returns true if at least one
            // file was created.
            bool anyCreated = false;
            Dictionary<double, string> dicVersions = FileManager.PHPVersionsFromDirectory(false);
            String mampPath = Settings.GetBaseMampPath();

            foreach (KeyValuePair<double, string> childitem in dicVersions)
            {
                String phpIniFile = mampPath + "conf\\" + childitem.Value + "\\php.ini";
                if (FileManager.FileExists(phpIniFile) == false)
                {
                    anyCreated = true;
                    String phpIniText = ResourceManager.GetResourceText("MAMP.Resources.Templates.php.MAMP.default.ini");
                    FileManager.SaveTextToFileThrowException(phpIniFile, phpIniText, true);
                }
            }

            if ( anyCreated ) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns short name for php, like 542 from php542.
        /// </summary>
        public string GetPHPShortName(string phpName)
        {
            // The check is case-sensitive. "php542" gives "542", "PHP542" throws, and a null
            // argument throws NullReferenceException.
            if (phpName.StartsWith("php"))
            {
                return phpName.Substring(3, phpName.Length - 3);
            }
            else
            {
                throw new Exception("Php file name could not be extracted from provided name.");
            }
        }

/// <summary>
/// Check if current path is full MAMP directory path. If not, false is returned.
/// </summary>
        public bool IsCurrentMAMPPathValid()
        {
            // Both strings are upper-cased, so the prefix test ignores case. A ServerRoot of
            // "c:/mamp/bin/apache" passes for a base path of "C:/MAMP/" but not for "C:\MAMP\",
            // because slashes are compared literally.
            string serverRoot = GetServerRootFromConf();
            if (serverRoot.ToUpper().StartsWith(Settings.GetBaseMampPath().ToUpper()))
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        public string getApachePortFromConf()
        {
            // The single [\r\n] means Listen must start a line, so "#Listen 80" is ignored. With
            // CRLF line endings the match begins at the \n. For example, "\r\nListen 8080" yields
            // "\nListen 8080".
            Match m = Regex.Match(apacheConfText, @"[\r\n]Listen +([0-9]+)");

            if (m.Success)
            {
                Match mnum = Regex.Match(m.Value, @"(\d+)");
                if (mnum.Success)
                {
                    try
                    {
                        // Parsing and reformatting normalises the digits, so "080" becomes "80". A
                        // value too large for int throws OverflowException, which is caught and
                        // yields an empty string.
                        int prt = int.Parse(mnum.Value);
                        return prt.ToString();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return string.Empty;
        }


        /// <summary>
        /// Extract MySQL port from template MySQL conf file.
        /// </summary>
        public string GetMySQLPortFromConf()
        {
            // Requires "port", exactly two tab characters, "=", then at least one space, at the
            // start of a line. "\nport\t\t= 3306" yields "3306", while "port = 3306" with spaces
            // is not matched.
            Match m = Regex.Match(mysqlConfText, "[\\r\\n]port\t\t= +([0-9]+)");
            if (m.Success)
            {
                Match mnum = Regex.Match(m.Value, @"(\d+)");
                if (mnum.Success)
                {
                    try
                    {
                        int prt = int.Parse(mnum.Value);
                        return prt.ToString();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Get information about path set in MySQL conf file for database data directory.
        /// </summary>
        public string GetMySQLDataDirFromConf()
        {
            // Takes the rest of the line after the first "datadir = " in the text; the dot
            // excludes \n but includes \r. The prefix, every space, CR and LF are then removed.
            // "datadir = C:/MAMP/db/mysql\r" becomes "C:/MAMP/db/mysql". Spaces inside the path
            // are removed as well.
            string pattern = @"datadir = ";
            Match m = Regex.Match(mysqlConfText, pattern + @".*");
            if (m.Success == true)
            {
                string res = m.Value;
                res = res.Replace(pattern, string.Empty);
                res = res.Replace(" ", string.Empty);
                res = res.Replace("\r", string.Empty);
                res = res.Replace("\n", string.Empty);
                return res;
            }
            return string.Empty;
        }

/// <summary>
/// Write error log path to conf file.
/// </summary>        
        public void WriteErrorLogPathToConf(string root)
        {
            // Backslashes in the new path are turned into forward slashes before the first quoted
            // ErrorLog value is located.
            root = FileManager.ChangeBackSlashToSlash(root);
            string regexstring = @"ErrorLog \""([^""]+)\""";
            Match m = Regex.Match(apacheConfText, regexstring);

            if (m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\"[^\"]*\"");
                if (m2.Success)
                {
                    string oldPath = m2.Value.Replace("\"", "");
                    // String.Replace changes every occurrence of the old path anywhere in the
                    // Apache text, not just the ErrorLog line.
                    apacheConfText = apacheConfText.Replace(oldPath, root);
                }
            }

        }

        public void WriteCustomLogPathToConf(string root)
        {
            // Same approach as WriteErrorLogPathToConf, but root is used as given, without slash
            // conversion. Every occurrence of the old CustomLog path in the Apache text is
            // replaced.
            string regexstring = @"CustomLog \""([^""]+)\""";
            Match m = Regex.Match(apacheConfText, regexstring);

            if (m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\"[^\"]*\"");
                if (m2.Success)
                {
                    string oldPath = m2.Value.Replace("\"", "");
                    apacheConfText = apacheConfText.Replace(oldPath, root);
                }
            }
        }

        public string GetPHPversion()
        {
            // Finds the first line that loads a PHP module from a DLL. The .* parts stop at line
            // ends, and the match ends at the last ".dll" followed by a quote on that line.
            string regexstring = @"LoadModule php.*_module.*php.*apache.*.dll""";
            Match m = Regex.Match(apacheConfText, regexstring);

            if (m.Success)
            {
                // The dots match any character. In "...bin/php/php7.4.33/php7apache2_4.dll" the
                // first hit is "php7.4.33", the folder name, which comes before the DLL name.
                Match m2 = Regex.Match(m.Value, @"php[56789].[0123456789].[0123456789]+");

                if (m2.Success)
                    return m2.Value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Read path to folder which contains php.ini configuration for php
        /// configured.
        /// </summary>        
        public string GetPHPIniDirFromConf()
        {
            // The directive must start a line. The quoted value is returned without its quotes,
            // e.g. "C:/MAMP/conf/php7.4.33".
            string regexstring = @"[\r\n]+PHPIniDir \""([^""]+)\""";
            Match m = Regex.Match(apacheConfText, regexstring);

            if (m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\"[^\"]*\"");

                if (m2.Success)
                {
                    return m2.Value.Replace("\"", "");
                }
            }
            return string.Empty;
        }

        public string getDocumentRootFromConf()
        {
            // Same extraction as GetPHPIniDirFromConf, applied to the first DocumentRoot directive
            // at the start of a line.
            string regexstring = @"[\r\n]+DocumentRoot \""([^""]+)\""";
            Match m = Regex.Match(apacheConfText, regexstring);

            if (m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\"[^\"]*\"");

                if (m2.Success)
                {
                    return m2.Value.Replace("\"", "");
                }

            }
            return string.Empty;
        }

        public string GetServerRootFromConf()
        {
            // Same extraction for ServerRoot. IsCurrentMAMPPathValid depends on this value.
            string regexstring = @"[\r\n]+ServerRoot \""([^""]+)\""";
            Match m = Regex.Match(apacheConfText, regexstring);

            if (m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\"[^\"]*\"");

                if (m2.Success)
                {
                    return m2.Value.Replace("\"", "");
                }
            }
            return string.Empty;
        }

        public string GetCustomLogFromConf()
        {
            // This pattern is not anchored to a line start, so the first occurrence anywhere is
            // used, including one that follows a '#'.
            string regexstring = @"CustomLog \""([^""]+)\""";
            Match m = Regex.Match(apacheConfText, regexstring);

            if (m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\"[^\"]*\"");

                if (m2.Success)
                {
                    return m2.Value.Replace("\"", "");
                }
            }
            return string.Empty;
        }

        public string GetScriptAliasFromConf()
        {
            // Matches only the exact text "ScriptAlias /cgi-bin/ " followed by a quoted path.
            string regexstring = @"ScriptAlias /cgi-bin/ \""([^""]+)\""";
            Match m = Regex.Match(apacheConfText, regexstring);

            if (m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\"[^\"]*\"");

                if (m2.Success)
                {
                    return m2.Value.Replace("\"", "");
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Method for determining cache already set for php, if any is set.
        /// </summary>
        public phpCaches GetCacheversion()
        {
            // The lookbehind requires a newline right before "extension", so commented lines
            // starting with ';' are ignored. (?=.dll) means any character then "dll". In
            // "php_apcu.dll", "apc" is followed by "u.d", so this apc check does not match the
            // apcu line. The checks run in enum order, and the first active cache wins.
            Match m = Regex.Match(phpConfText, @"(?<=[\r\n]extension=php_)apc(?=.dll)");
            if (m.Success)
                return phpCaches.apc;

            m = Regex.Match(phpConfText, @"(?<=[\r\n]extension=php_)apcu(?=.dll)");
            if (m.Success)
                return phpCaches.apcu;

            m = Regex.Match(phpConfText, @"(?<=[\r\n]extension=php_)eaccelerator(?=.dll)");
            if (m.Success)
                return phpCaches.eaccelerator;

            m = Regex.Match(phpConfText, @"(?<=[\r\n]extension=php_)xcache(?=.dll)");
            if (m.Success)
                return phpCaches.xcache;

            // opcache is loaded as a zend_extension, so its pattern has a different prefix from
            // the other four.
            m = Regex.Match(phpConfText, @"(?<=[\r\n]zend_extension=php_)opcache(?=.dll)");
            if (m.Success)
                return phpCaches.opcache;

            return phpCaches.nocache;
        }

        /// <summary>
        /// Return string value for caching.
        /// </summary>        
        public string GetCacheName()
        {
            // Same checks in the same order as GetCacheversion, but returns the name string, or an
            // empty string when no cache is active.
            Match m = Regex.Match(phpConfText, @"(?<=[\r\n]extension=php_)apc(?=.dll)");
            if (m.Success)
                return "apc";

            m = Regex.Match(phpConfText, @"(?<=[\r\n]extension=php_)apcu(?=.dll)");
            if (m.Success)
                return "apcu";

            m = Regex.Match(phpConfText, @"(?<=[\r\n]extension=php_)eaccelerator(?=.dll)");
            if (m.Success)
                return "eaccelerator";

            m = Regex.Match(phpConfText, @"(?<=[\r\n]extension=php_)xcache(?=.dll)");
            if (m.Success)
                return "xcache";

            m = Regex.Match(phpConfText, @"(?<=[\r\n]zend_extension=php_)opcache(?=.dll)");
            if (m.Success)
                return "opcache";

            return string.Empty;
        }

        public string GetPythonLibPath()
        {
            // Returns the text between the quote after "WSGIPythonPath " and the last quote on
            // that line. The .* is greedy and does not cross line ends.
            Match m = Regex.Match(apacheConfText, @"(?<=WSGIPythonPath "").*(?="")");
            if (m.Success)
                return m.Value;

            return string.Empty;
        }

        public string GetPythonHomePath()
        {
            Match m = Regex.Match(apacheConfText, @"(?<=WSGIPythonHome "").*(?="")");
            if (m.Success)
                return m.Value;

            return string.Empty;
        }

        /// <summary>
        /// Get DocumentRoot from nginx conf.
        /// </summary>        
        public string getNginxDocumentRoot()
        {
            // [^]] matches any character except ']', newlines included, and is greedy. The match
            // therefore ends at the last '";' that comes before the next ']' in the nginx text.
            string regexstring = Constants.NginxDocRootText + @"""([^]]+)"";";

            Match m = Regex.Match(NginxConfText, regexstring);

            if (m.Success)
            {
                // The second pattern takes everything between the first quote and the last quote
                // in the first match. Removing all quotes leaves the path.
                Match m2 = Regex.Match(m.Value, "\"[^]]*\"");
                if (m2.Success)
                {
                    return m2.Value.Replace("\"", string.Empty);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Get Nginx port from conf file.
        /// </summary>        
        public int getNginxListenPort()
        {
            // Strips the listen prefix, "default_server;" and all spaces from the match, then
            // parses what remains. "listen 8080 default_server;" yields 8080, assuming the prefix
            // constant is the text before the number.
            string regexstring = Constants.NginxPortListen + "([^]]+)" + @"default_server;";
            Match m = Regex.Match(NginxConfText, regexstring);

            if (m.Success)
            {
                string val = m.Value.Replace(Constants.NginxPortListen, string.Empty);
                val = val.Replace("default_server;", string.Empty);
                val = val.Replace(" ", string.Empty);
                // int.Parse throws FormatException if anything other than digits is left after
                // stripping.
                return int.Parse(val);
            }
            // Unlike the other nginx getters, a missing listen line throws instead of returning an
            // empty value.
            throw new Exception("Port number was not correct in config file.");
        }

        /// <summary>
        /// Get Nginx pid path from conf file.
        /// </summary>        
        public string getNginxPIDPath()
        {
            // Returns the whole match, prefix included, not just the path. The greedy [^]]+ lets
            // the match run across lines up to the last ".pid;" before any ']'.
            string regexstring = Constants.NginxPidPath + "([^]]+)" + @".pid;";
            Match m = Regex.Match(NginxConfText, regexstring);

            if (m.Success)
                return m.Value;

            return string.Empty;
        }

        /// <summary>
        /// Get Nginx access log path from conf file.
        /// </summary>        
        public string getNginxAccessLog()
        {
            // Returns the full matched text, from the access-log prefix through
            // "nginx_access.log;".
            string regexstring = Constants.NginxAccessLogPath + "([^]]+)" + @"nginx_access.log;";
            Match m = Regex.Match(NginxConfText, regexstring);

            if (m.Success)
                return m.Value;

            return string.Empty;
        }

        /// <summary>
        // Get Nginx error log path from conf file.
        /// </summary>        
        public string getNginxErrorLog()
        {
            string regexstring = Constants.NginxErrorLogPath + "([^]]+)" + @"nginx_error.log;";
            Match m = Regex.Match(NginxConfText, regexstring);

            if (m.Success)
                return m.Value;

            return string.Empty;
        }

        /// <summary>
        /// Alias doc roots for localhost.
        /// </summary>        
        public ICollection<string> getNginxAliasDocRoots()
        {
            ICollection<string> res = new List<string> { };

            // Each match is the alias prefix, a run of characters that are none of 'b', 'i', 'n'
            // or ';', and then the literal "bin;".
            string regexstring = Constants.NginxAliasDocRootPath + @"[^bin;]*" + @"bin;";
            MatchCollection mc = Regex.Matches(NginxConfText, regexstring);

            foreach (Match m in mc)
            {
                try
                {
                    // Each entry is the full matched directive text, not just a path.
                    res.Add(m.Value);
                }
                catch (Exception)
                {
                }
            }
            return res;
        }

        public ICollection<string> getNginxPHPCGIPaths()
        {
            ICollection<string> res = new List<string> { };

            // Each match runs from the CGI prefix to the first following ';', which is included.
            string regexstring = Constants.NginxPHPCGIPath + @"[^;]*" + @";";
            MatchCollection mc = Regex.Matches(NginxConfText, regexstring);

            foreach (Match m in mc)
            {
                try
                {
                    res.Add(m.Value);
                }
                catch (Exception)
                {
                }
            }
            return res;
        }

        /// <summary>
        /// Write provided document root to apache config file as document root.
        /// </summary>        
        public bool writeDocumentRootToConf(string newdocroot)
        {
            // The pattern includes every newline before DocumentRoot. Those newlines are replaced
            // by a single CRLF, so "\r\n\r\nDocumentRoot \"C:/old\"" becomes "\r\nDocumentRoot
            // \"C:/new\"". newdocroot is inserted as given, without slash conversion.
            string regexstring = @"[\r\n]+DocumentRoot \""([^""]+)\""";
            Match m = Regex.Match(apacheConfText, regexstring);

            if (m.Success)
            {
                string oldPath = string.Empty;
                Match m2 = Regex.Match(m.Value, "\"[^\"]*\"");
                if (m2.Success)
                {
                    oldPath = m2.Value.Replace("\"", "");
                    apacheConfText = apacheConfText.Replace(m.Value, "\r\nDocumentRoot \"" + newdocroot + "\"");
                    // Renames the <Directory "old"> block that refers to the old root, so its
                    // access rules follow the new DocumentRoot. Only an exact textual match of the
                    // old path is changed.
                    apacheConfText = apacheConfText.Replace("<Directory \"" + oldPath + "\">", "<Directory \"" + newdocroot + "\">");
                }
                // Returns true whenever the directive is found. The pattern already guarantees a
                // quoted value, so the inner match succeeds in that case.
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool WriteServerRootToConf(string root)
        {
            string regexstring = @"[\r\n]+ServerRoot \""([^""]+)\""";
            Match m = Regex.Match(apacheConfText, regexstring);

            if (m.Success)
            {
                string oldPath = string.Empty;
                Match m2 = Regex.Match(m.Value, "\"[^\"]*\"");
                if (m2.Success)
                {
                    oldPath = m2.Value.Replace("\"", "");
                }
                // Only the ServerRoot line itself is rewritten. oldPath is not used afterwards.
                apacheConfText = apacheConfText.Replace(m.Value, "\r\nServerRoot \"" + root + "\"");
                return true;
            }
            return false;
        }

/// <summary>
/// Change Apache port.
/// </summary>        
        public bool writeApachePortToConf(int port)
        {
            // The match starts at the single newline character just before Listen. With CRLF
            // endings, the preceding \r is left in place, so "\r\nListen 80" becomes "\r\nListen
            // 8080". Every identical "\nListen 80" in the text is replaced.
            Match m = Regex.Match(apacheConfText, @"[\r\n]Listen +([0-9]+)");

            if (m.Success)
            {
                apacheConfText = apacheConfText.Replace(m.Value, "\nListen " + port.ToString());
                return true;
            }
            return false;
        }

        public bool writeApachePortToConf(string newport)
        {
            // Same as the int overload, but the new port text is inserted unchecked. A non-numeric
            // value makes the line unreadable to getApachePortFromConf.
            string regexstring = @"[\r\n]Listen +([0-9]+)";
            Match m = Regex.Match(apacheConfText, regexstring);

            if (m.Success)
            {
                apacheConfText = apacheConfText.Replace(m.Value, "\nListen " + newport);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Write novo path to error log.
        /// </summary>        
        public bool WritePHPErrorLogToConf(string root)
        {
            // Backslashes become forward slashes. Spaces around '=' and a quoted value are
            // required, e.g. error_log = "C:/MAMP/logs/php_error.log".
            root = FileManager.ChangeBackSlashToSlash(root);
            string regexstring = @"[\r\n]+error_log = \""([^""]+)\""";
            Match m = Regex.Match(phpConfText, regexstring);

            if (m.Success)
            {
                string oldPath = string.Empty;
                Match m2 = Regex.Match(m.Value, "\"[^\"]*\"");
                if (m2.Success)
                {
                    oldPath = m2.Value.Replace("\"", "");
                    // The matched text, including its leading newlines, is replaced by one CRLF
                    // and the new directive.
                    phpConfText = phpConfText.Replace(m.Value, "\r\nerror_log = \"" + root + "\"");
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Write to extentionsion_dir fo configuration for php.
        /// </summary>        
        public bool WritePHPExtensionDirToConf(string root)
        {
            // Same rewrite as WritePHPErrorLogToConf, but root is used without slash conversion.
            string regexstring = @"[\r\n]+extension_dir = \""([^""]+)\""";
            Match m = Regex.Match(phpConfText, regexstring);

            if (m.Success)
            {
                string oldPath = string.Empty;
                Match m2 = Regex.Match(m.Value, "\"[^\"]*\"");
                if (m2.Success)
                {
                    oldPath = m2.Value.Replace("\"", "");
                    phpConfText = phpConfText.Replace(m.Value, "\r\nextension_dir = \"" + root + "\"");
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Write php session path to php ini conf file.
        /// </summary>        
        public bool WritePHPSessionSavePathToConf(string root)
        {
            // This directive must have no spaces around '=', and the value must be quoted. The '.'
            // in "session.save_path" matches any character.
            string regexstring = @"[\r\n]+session.save_path=\""([^""]+)\""";
            Match m = Regex.Match(phpConfText, regexstring);

            if (m.Success)
            {
                string oldPath = string.Empty;
                Match m2 = Regex.Match(m.Value, "\"[^\"]*\"");
                if (m2.Success)
                {
                    oldPath = m2.Value.Replace("\"", "");
                    phpConfText = phpConfText.Replace(m.Value, "\r\nsession.save_path=\"" + root + "\"");
                }
                return true;
            }
            return false;
        }

        public bool WriteMySQLBaseDirToConf(string root)
        {
            root = FileManager.ChangeBackSlashToSlash(root);
            // Not anchored, so the first "basedir = " anywhere in the text is used. The .* takes
            // the rest of the line including a trailing \r, so "basedir = C:/old\r\n" becomes
            // "basedir = C:/new\n".
            string regexstring = @"basedir = .*";
            Match m = Regex.Match(mysqlConfText, regexstring);

            if (m.Success)
            {
                mysqlConfText = mysqlConfText.Replace(m.Value, "basedir = " + root);
                return true;
            }
            return false;
        }

        public bool WriteMySQLDataDirToConf(string root)
        {
            root = FileManager.ChangeBackSlashToSlash(root);
            // Same rewrite as WriteMySQLBaseDirToConf, for the first "datadir = " occurrence.
            // GetMySQLDataDirFromConf reads back the value written here.
            string regexstring = @"datadir = .*";
            Match m = Regex.Match(mysqlConfText, regexstring);

            if (m.Success)
            {
                mysqlConfText = mysqlConfText.Replace(m.Value, "datadir = " + root);
                return true;
            }
            return false;
        }

        public bool WriteMySQLLogErrorToConf(string root)
        {
            root = FileManager.ChangeBackSlashToSlash(root);
            // The replacement adds "\r\n" before "log-error=", while the matched text starts at
            // "log-error" itself and takes the rest of the line, a trailing \r included.
            string regexstring = @"log-error=.*";
            Match m = Regex.Match(mysqlConfText, regexstring);

            if (m.Success)
            {
                mysqlConfText = mysqlConfText.Replace(m.Value, "\r\nlog-error=" + root);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Write MySQL port to conf file.
        /// </summary>        
        public void writeMySQLPortToConf(int port)
        {
            // Same tab-based pattern as GetMySQLPortFromConf. The replacement keeps the two tabs,
            // so the new value can be read back. A missing line is ignored silently.
            Match m = Regex.Match(mysqlConfText, "[\\r\\n]port\t\t= +([0-9]+)");
            if (m.Success)
            {
                mysqlConfText = mysqlConfText.Replace(m.Value, "\nport\t\t= " + port.ToString());
            }
        }

        /// <summary>
        /// Write php version to Apache conf file.
        /// </summary>        
        public void writePHPVersion(string phpver)
        {
            // Locates the current PHP LoadModule line with the same pattern as GetPHPversion. The
            // whole line up to the closing quote is replaced.
            string regexstring = @"LoadModule php.*_module.*php.*apache.*.dll""";
            Match m = Regex.Match(apacheConfText, regexstring);

            if (m.Success)
            {
                string val = m.Value;
                string phpmajor = @"5";
                try
                {
                    // The major version is the first character after "php" is removed, so
                    // "php7.4.33" gives "7". An empty phpver throws ArgumentOutOfRangeException
                    // and a null one throws NullReferenceException. Both are caught, and the
                    // default "5" is kept.
                    phpmajor = phpver.Replace("php", string.Empty).Substring(0, 1);
                }
                catch (Exception)
                {
                    SimpleLogger.Add2LogDirectly("Error - in parsing php major version. Phpversion is: <start>" + phpver + "<end>");
                }

                // For base "C:\MAMP\" and "php7.4.33" this gives LoadModule php7_module
                // "C:\MAMP\bin\php\php7.4.33\php7apache2_2.dll".
                string newval = @"LoadModule php" + phpmajor +"_module " + "\"" + Settings.GetBaseMampPath() + "bin\\php\\" + phpver + "\\php" + phpmajor + "apache" + apacheversion + ".dll\"";

                SimpleLogger.Add2LogDirectly("Old php module line is: " + val);
                SimpleLogger.Add2LogDirectly("New php module line is: " + newval);

                //replace php version in current line with the new
                // one which is supplied...
                Match m2 = Regex.Match(m.Value, @"php[56789].[0123456789].[0123456789]+");
                // The line is rewritten only if a version can be read from the old line. Otherwise
                // only a log entry is made.
                if (m2.Success)
                {
                    SimpleLogger.Add2LogDirectly("Replacing following php version: " + m2.Value);
                    apacheConfText = apacheConfText.Replace(val, newval);
                }
                else
                {
                    SimpleLogger.Add2LogDirectly("Could not locate old php version.");
                }

            }
            else
            {
                SimpleLogger.Add2LogDirectly("Could not find php module line.");
            }
        }


        /// <summary>
        /// Write PHP ini folder path to configuration file.
        /// </summary>
        public void writePHPIniDir(string phpver)
        {
            // Rewrites the first PHPIniDir directive at the start of a line. The new value points
            // at <base>conf\<phpver>\php.ini.
            string regexstring = @"[\r\n]+PHPIniDir \""([^""]+)\""";
            Match m = Regex.Match(apacheConfText, regexstring);

            if (m.Success)
            {
                string newval = @"PHPIniDir " + "\"" + Settings.GetBaseMampPath() + "conf\\" + phpver + "\\php.ini\"";

                Match m2 = Regex.Match(m.Value, "\"[^\"]*\"");
                if (m2.Success)
                {
                    string oldval = @"PHPIniDir " + m2.Value;
                    // The search text is built without the leading newline, so every PHPIniDir
                    // line with the same quoted value is replaced.
                    apacheConfText = apacheConfText.Replace(oldval, newval);
                }
            }
        }

        public void writeAdditionalLibrariesToPHP(string phpver)
        {
            SimpleLogger.Add2LogDirectly("Started Additional libraries method. PHP Version:" + phpver);

            // Matches the example comment block of the stock Apache file. "modules*." means
            // "module", optional 's' characters, then any single character, so
            // "modules/mod_foo.so" matches.
            string regexstring = @"# Example:\r\n# LoadModule foo_module modules*.mod_foo.so\r\n#\r\n";
            string phpmajor = @"5";
            int iphpmajor = 5;
            try
            {
                phpmajor = phpver.Replace("php", string.Empty).Substring(0, 1);
                SimpleLogger.Add2LogDirectly("Additional libraries, supplied version - " + phpver); 
                // If the character is not a digit, TryParse sets iphpmajor to 0, so no libraries
                // are added.
                int.TryParse(phpmajor, out iphpmajor);
            }
            catch (Exception)
            {
                SimpleLogger.Add2LogDirectly("Error - in parsing php major version. Phpversion is: " + phpver);
            }

            // Redundant backslashes are cleared first, then slashes are turned forward, so the
            // LoadFile paths use '/'.
            string phpFolder = Settings.GetBaseMampPath() + "bin\\php\\" + phpver;
            phpFolder = FileManager.ClearExcessBackSlashes(phpFolder);
            phpFolder = FileManager.ChangeBackSlashToSlash(phpFolder);

            Match m = Regex.Match(apacheConfText, regexstring);
            if (m.Success)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(@"# Example:");
                sb.AppendLine(@"# LoadModule foo_module modules/mod_foo.so");
                sb.AppendLine(@"#");
                // The three LoadFile lines are added only for major version 6 or higher.
                // AppendLine uses the platform newline, which is CRLF on Windows, matching the
                // \r\n in the patterns above.
                if (iphpmajor > 5)
                {
                    SimpleLogger.Add2LogDirectly("Active PHP version 7 or later, adding additional libraries.");
                    sb.AppendLine(@"#");
                    sb.AppendLine(@"# Additional libraries");
                    sb.AppendLine(@"#");
                    sb.AppendLine("LoadFile " + "\"" + phpFolder + "/libeay32.dll\"");
                    sb.AppendLine("LoadFile " + "\"" + phpFolder + "/ssleay32.dll\"");
                    sb.AppendLine("LoadFile " + "\"" + phpFolder + "/libssh2.dll\"");
                    sb.AppendLine("# End Additional libraries");
                    sb.AppendLine("#");
                }
                else
                {
                    SimpleLogger.Add2LogDirectly("Apaceh conf - Not using additional libraries.");
                }

                // Matches a block this method wrote earlier: the two example lines, four '#'
                // lines, three Load lines, "# End..." and '#'. The generated text fits this shape
                // exactly.
                string alreadySetLibs = @"# Example:\r\n# LoadModule foo_module modules.*\r\n#.*\r\n#.*\r\n#.*\r\n#.*\r\nLoad.*\r\nLoad.*\r\nLoad.*\r\n# End.*\r\n#.*\r\n";

                Match m2 = Regex.Match(apacheConfText, alreadySetLibs);

                String newchanges = string.Empty;
                // Replacing the earlier block, instead of the bare example, keeps repeated calls
                // from stacking blocks. Switching back to PHP 5 removes the library lines.
                if ( m2.Success == true ) {
                    SimpleLogger.Add2LogDirectly("Apache conf already has additional libraries set.");
                    newchanges = apacheConfText.Replace(m2.Value, sb.ToString());
                } else {
                    newchanges = apacheConfText.Replace(m.Value, sb.ToString());
                }
                
                apacheConfText = newchanges;

            }
            else
            {
                SimpleLogger.Add2LogDirectly("Error - could not locate example modules section.");
            }
        }

        /// <summary>
        /// Write php addons. Currently just writing caches.
        /// </summary>        
        public void writeCacheToPHPIni(string caheName)
        {
            phpCaches currentCache = phpCaches.nocache;

            // Names are compared in lower case. Any unknown name, such as "none", leaves nocache,
            // which comments out all five. A null name throws NullReferenceException.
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

            // Every branch follows the same pattern: remove the ';' from the chosen cache's line,
            // then comment out each other cache. For example, choosing "APC" when xcache is active
            // and apc is commented activates apc and turns xcache into
            // ";extension=php_xcache.dll".
            if (currentCache == phpCaches.apc)
            {
                phpConfText = phpConfText.Replace(";extension=php_apc.dll", "extension=php_apc.dll");

                // A line is commented only when no commented copy exists anywhere in the text, so
                // an already commented line never gets a second ';'.
                if (!phpConfText.Contains(";extension=php_apcu.dll"))
                {
                    phpConfText = phpConfText.Replace("extension=php_apcu.dll", ";extension=php_apcu.dll");
                }
                if (!phpConfText.Contains(";extension=php_eaccelerator.dll"))
                {
                    phpConfText = phpConfText.Replace("extension=php_eaccelerator.dll", ";extension=php_eaccelerator.dll");
                }
                if (!phpConfText.Contains(";extension=php_xcache.dll"))
                {
                    phpConfText = phpConfText.Replace("extension=php_xcache.dll", ";extension=php_xcache.dll");
                }
                if (!phpConfText.Contains(";zend_extension=php_opcache.dll"))
                {
                    phpConfText = phpConfText.Replace("zend_extension=php_opcache.dll", ";zend_extension=php_opcache.dll");
                }
            }
            else if (currentCache == phpCaches.apcu)
            {
                phpConfText = phpConfText.Replace(";extension=php_apcu.dll", "extension=php_apcu.dll");

                if (!phpConfText.Contains(";extension=php_apc.dll"))
                {
                    phpConfText = phpConfText.Replace("extension=php_apc.dll", ";extension=php_apc.dll");
                }
                if (!phpConfText.Contains(";extension=php_eaccelerator.dll"))
                {
                    phpConfText = phpConfText.Replace("extension=php_eaccelerator.dll", ";extension=php_eaccelerator.dll");
                }
                if (!phpConfText.Contains(";extension=php_xcache.dll"))
                {
                    phpConfText = phpConfText.Replace("extension=php_xcache.dll", ";extension=php_xcache.dll");
                }
                if (!phpConfText.Contains(";zend_extension=php_opcache.dll"))
                {
                    phpConfText = phpConfText.Replace("zend_extension=php_opcache.dll", ";zend_extension=php_opcache.dll");
                }
            }
            else if (currentCache == phpCaches.eaccelerator)
            {
                phpConfText = phpConfText.Replace(";extension=php_eaccelerator.dll", "extension=php_eaccelerator.dll");

                if (!phpConfText.Contains(";extension=php_apc.dll"))
                {
                    phpConfText = phpConfText.Replace("extension=php_apc.dll", ";extension=php_apc.dll");
                }
                if (!phpConfText.Contains(";extension=php_apcu.dll"))
                {
                    phpConfText = phpConfText.Replace("extension=php_apcu.dll", ";extension=php_apcu.dll");
                }
                if (!phpConfText.Contains(";extension=php_xcache.dll"))
                {
                    phpConfText = phpConfText.Replace("extension=php_xcache.dll", ";extension=php_xcache.dll");
                }
                if (!phpConfText.Contains(";zend_extension=php_opcache.dll"))
                {
                    phpConfText = phpConfText.Replace("zend_extension=php_opcache.dll", ";zend_extension=php_opcache.dll");
                }
            }
            else if (currentCache == phpCaches.xcache)
            {
                phpConfText = phpConfText.Replace(";extension=php_xcache.dll", "extension=php_xcache.dll");

                if (!phpConfText.Contains(";extension=php_apc.dll"))
                {
                    phpConfText = phpConfText.Replace("extension=php_apc.dll", ";extension=php_apc.dll");
                }
                if (!phpConfText.Contains(";extension=php_apcu.dll"))
                {
                    phpConfText = phpConfText.Replace("extension=php_apcu.dll", ";extension=php_apcu.dll");
                }
                if (!phpConfText.Contains(";extension=php_eaccelerator.dll"))
                {
                    phpConfText = phpConfText.Replace("extension=php_eaccelerator.dll", ";extension=php_eaccelerator.dll");
                }
                if (!phpConfText.Contains(";zend_extension=php_opcache.dll"))
                {
                    phpConfText = phpConfText.Replace("zend_extension=php_opcache.dll", ";zend_extension=php_opcache.dll");
                }
            }
            else if (currentCache == phpCaches.opcache)
            {
                phpConfText = phpConfText.Replace(";zend_extension=php_opcache.dll", "zend_extension=php_opcache.dll");

                if (!phpConfText.Contains(";extension=php_apc.dll"))
                {
                    phpConfText = phpConfText.Replace("extension=php_apc.dll", ";extension=php_apc.dll");
                }
                if (!phpConfText.Contains(";extension=php_apcu.dll"))
                {
                    phpConfText = phpConfText.Replace("extension=php_apcu.dll", ";extension=php_apcu.dll");
                }
                if (!phpConfText.Contains(";extension=php_eaccelerator.dll"))
                {
                    phpConfText = phpConfText.Replace("extension=php_eaccelerator.dll", ";extension=php_eaccelerator.dll");
                }
                if (!phpConfText.Contains(";extension=php_xcache.dll"))
                {
                    phpConfText = phpConfText.Replace("extension=php_xcache.dll", ";extension=php_xcache.dll");
                }
            }
            else
            {
                //only add needed slashes if nothing is selected...
                if (!phpConfText.Contains(";extension=php_apc.dll"))
                {
                    phpConfText = phpConfText.Replace("extension=php_apc.dll", ";extension=php_apc.dll");
                }
                if (!phpConfText.Contains(";extension=php_apcu.dll"))
                {
                    phpConfText = phpConfText.Replace("extension=php_apcu.dll", ";extension=php_apcu.dll");
                }
                if (!phpConfText.Contains(";extension=php_eaccelerator.dll"))
                {
                    phpConfText = phpConfText.Replace("extension=php_eaccelerator.dll", ";extension=php_eaccelerator.dll");
                }
                if (!phpConfText.Contains(";extension=php_xcache.dll"))
                {
                    phpConfText = phpConfText.Replace("extension=php_xcache.dll", ";extension=php_xcache.dll");
                }
                if (!phpConfText.Contains(";zend_extension=php_opcache.dll"))
                {
                    phpConfText = phpConfText.Replace("zend_extension=php_opcache.dll", ";zend_extension=php_opcache.dll");
                }
            }
        }

        public void WriteMAMPAliasToConf(string root)
        {
            // Backslashes become forward slashes. The quoted path of the first "Alias /MAMP"
            // directive is then taken as the old path.
            root = FileManager.ChangeBackSlashToSlash(root);
            string regexstring = @"Alias /MAMP \""([^""]+)\""";
            Match m = Regex.Match(apacheConfText, regexstring);

            if (m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\"[^\"]*\"");
                if (m2.Success)
                {
                    string oldPath = m2.Value.Replace("\"", "");
                    // Every occurrence of the old path in the Apache text is replaced, so a
                    // <Directory> block that names it moves along with the alias.
                    apacheConfText = apacheConfText.Replace(oldPath, root);
                    apacheConfText = apacheConfText.Replace(oldPath, root);
                }
            }

        }

        public void WritePHPMyAdminPathToConf(string root)
        {
            // Same replacement as WriteMAMPAliasToConf, driven by the path in the "Alias
            // /phpMyAdmin" directive.
            root = FileManager.ChangeBackSlashToSlash(root);
            string regexstring = @"Alias /phpMyAdmin \""([^""]+)\""";
            Match m = Regex.Match(apacheConfText, regexstring);

            if (m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\"[^\"]*\"");
                if (m2.Success)
                {
                    string oldPath = m2.Value.Replace("\"", "");
                    apacheConfText = apacheConfText.Replace(oldPath, root);
                    apacheConfText = apacheConfText.Replace(oldPath, root);
                }
            }
        }

        public void WriteSQLiteManagerPathToConf(string root)
        {
            // Same replacement, driven by the path in the "Alias /SQLiteManager" directive.
            root = FileManager.ChangeBackSlashToSlash(root);
            string regexstring = @"Alias /SQLiteManager \""([^""]+)\""";
            Match m = Regex.Match(apacheConfText, regexstring);

            if (m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\"[^\"]*\"");
                if (m2.Success)
                {
                    string oldPath = m2.Value.Replace("\"", "");
                    apacheConfText = apacheConfText.Replace(oldPath, root);
                    apacheConfText = apacheConfText.Replace(oldPath, root);
                }
            }
        }

        public void WritephpLiteAdminPathToConf(string root)
        {
            // Same replacement, driven by the path in the "Alias /phpLiteAdmin" directive.
            root = FileManager.ChangeBackSlashToSlash(root);
            string regexstring = @"Alias /phpLiteAdmin \""([^""]+)\""";
            Match m = Regex.Match(apacheConfText, regexstring);

            if (m.Success)
            {
                Match m2 = Regex.Match(m.Value, "\"[^\"]*\"");
                if (m2.Success)
                {
                    string oldPath = m2.Value.Replace("\"", "");
                    apacheConfText = apacheConfText.Replace(oldPath, root);
                    apacheConfText = apacheConfText.Replace(oldPath, root);
                }
            }
        }

        /// <summary>
        /// Write MySQL port number to PHP My Admin config file.
        /// </summary>
        public bool WritemySQLPortToPhpMyAdminConf(string port)
        {
            // Requires the line to end with the "// MySQL port" comment. The lazy .*? takes only
            // the current quoted port.
            string regexstring = @"\$cfg\['Servers'\]\[\$i\]\['port'\] = '.*?'; // MySQL port";
            Match m = Regex.Match(phpmyAdminConfText, regexstring);

            if (m.Success)
            {
                // "$cfg['Servers'][$i]['port'] = '3306'; // MySQL port" becomes the same line with
                // the new port. Returns false and changes nothing when the line is missing.
                phpmyAdminConfText = phpmyAdminConfText.Replace(m.Value, "$cfg['Servers'][$i]['port'] = '" + port + "'; // MySQL port");
                return true;
            }
            return false;
        }

        public void writePythonHomePath()
        {
            // The Python folder comes from Settings and always has its backslashes converted to
            // forward slashes.
            string newPythonHome = FileManager.ChangeBackSlashToSlash(Settings.GetPathToPythonFolder());

            Match m = Regex.Match(apacheConfText, @"(?<=WSGIPythonHome "").*(?="")");
            if (m.Success)
            {
                // Rebuilds the full directive from the matched value, so only the exact
                // "WSGIPythonHome \"...\"" text is replaced.
                string val = "WSGIPythonHome \"" + m.Value + "\"";
                string newval = "WSGIPythonHome \"" + newPythonHome + "\"";

                //replace value in current line with the new
                // one which is supplied...
                apacheConfText = apacheConfText.Replace(val, newval);
            }
            else
            {
                SimpleLogger.Add2LogDirectly("Could not find python home path line.");
            }
        }

        public void writePythonLibPath()
        {
            // Same rewrite as writePythonHomePath, applied to WSGIPythonPath with the library
            // folder from Settings.
            string newPythonLibPath = FileManager.ChangeBackSlashToSlash(Settings.GetPathToPythonLibFolder());

            Match m = Regex.Match(apacheConfText, @"(?<=WSGIPythonPath "").*(?="")");
            if (m.Success)
            {
                string val = "WSGIPythonPath \"" + m.Value + "\"";
                string newval = "WSGIPythonPath \"" + newPythonLibPath + "\"";

                //replace value in current line with the new
                // one which is supplied...
                apacheConfText = apacheConfText.Replace(val, newval);
            }
            else
            {
                SimpleLogger.Add2LogDirectly("Could not find python lib path line.");
            }
        }

        /// <summary>
        /// Check if php version set in config file actually exists, and are there files
        /// in the directory.
        /// </summary>        
        public bool DoesPHPVersionSetInConfigExists()
        {
            // Builds <base>bin\php\<version> from the Apache module line. The version counts as
            // present only if that directory contains files.
            string fullPhpPath = Settings.GetBaseMampPath() + "bin\\php\\" + GetPHPversion();
            if (FileManager.DoesDirectoryContainFiles(fullPhpPath))
                return true;
            return false;
        }

        /// <summary>
        /// Rewrite nginx port.
        /// </summary>        
        public bool writeNginxPortToConf(int nginxport)
        {
            // Uses the same pattern as getNginxListenPort. The whole match, from the listen prefix
            // to "default_server;", is replaced.
            string regexstring = Constants.NginxPortListen + "([^]]+)" + @"default_server;";
            Match m = Regex.Match(NginxConfText, regexstring);

            if (m.Success)
            {
                SimpleLogger.Add2LogDirectly("Nginx port from configuration: " + m.Value);
                // The new text has exactly one space before "default_server;", e.g. the prefix
                // followed by "8080 default_server;".
                string newval = Constants.NginxPortListen + string.Format("{0} default_server;", nginxport.ToString());

                NginxConfText = NginxConfText.Replace(m.Value, newval);
                return true;
            }
            else
            {
                SimpleLogger.Add2LogDirectly("Error - there was an error in reading Nginx port from configuration!");
                return false;
            }
        }

        /// <summary>
        /// Write nginx pid path.
        /// </summary>        
        public bool writeNginxPIDPath()
        {
            string regexstring = Constants.NginxPidPath + "([^]]+)" + @".pid;";
            Match m = Regex.Match(NginxConfText, regexstring);

            if (m.Success)
            {
                // Fills the pid template with the base path plus the pid location, with slashes
                // turned forward, and replaces the whole matched directive.
                string newval = string.Format(Constants.NginxConfigureTextPid, FileManager.ChangeBackSlashToSlash(Settings.GetBaseMampPath() + Constants.NginxConfigureTextPidLocation));
                NginxConfText = NginxConfText.Replace(m.Value, newval);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replace Nginx document root.
        /// </summary>        
        public bool writeNginxDocumentRoot(string newdocroot)
        {
            string regexstring = Constants.NginxDocRootText + "\"([^]]+)\";";
            Match m = Regex.Match(NginxConfText, regexstring);

            if (m.Success)
            {
                // The new root has its slashes turned forward and is inserted through the root
                // template. The greedy match can span several lines, and all of them are replaced.
                string newval = string.Format(Constants.NginxConfigureTextRoot, FileManager.ChangeBackSlashToSlash(newdocroot));
                NginxConfText = NginxConfText.Replace(m.Value, newval);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Write nginx access log.
        /// </summary>        
        public bool writeNginxAccessLog()
        {
            string regexstring = Constants.NginxAccessLogPath + "([^]]+)" + "nginx_access.log;";
            Match m = Regex.Match(NginxConfText, regexstring);

            if (m.Success)
            {
                // The access-log template receives only the base path. The template decides the
                // rest of the log path.
                string newval = string.Format(Constants.NginxConfigureTextAccess,
                    FileManager.ChangeBackSlashToSlash(Settings.GetBaseMampPath()));
                NginxConfText = NginxConfText.Replace(m.Value, newval);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Write Nginx error log path to config file.
        /// </summary>
        public bool writeNginxErrorLog()
        {
            string regexstring = Constants.NginxErrorLogPath + "([^]]+)" + "nginx_error.log;";
            Match m = Regex.Match(NginxConfText, regexstring);

            if (m.Success)
            {
                // Same rewrite as writeNginxAccessLog, using the error-log template and pattern.
                string newval = string.Format(Constants.NginxConfigureTextErrorLog,
                    FileManager.ChangeBackSlashToSlash(Settings.GetBaseMampPath()));
                NginxConfText = NginxConfText.Replace(m.Value, newval);
                return true;
            }
            return false;
        }

        public bool writeNginxAliasDocRoots()
        {
            // Uses the same pattern as getNginxAliasDocRoots. The loop returns after handling the
            // first match, so only that match's text is rewritten, though Replace changes every
            // identical copy of it.
            string regexstring = Constants.NginxAliasDocRootPath + @"[^bin;]*" + @"bin;";
            MatchCollection mc = Regex.Matches(NginxConfText, regexstring);
            foreach (Match m in mc)
            {
                string newval = string.Format(Constants.NginxConfigureTextBinLocations,
                    FileManager.ChangeBackSlashToSlash(Settings.GetBaseMampPath()));
                NginxConfText = NginxConfText.Replace(m.Value, newval);
                return true;
            }
            return false;
        }

    }
}

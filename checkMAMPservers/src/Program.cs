/*
 * Prints the Apache and MySQL ports and the document root that the install folder's configuration
 * holds, then stops if IsCurrentMAMPPathValid says its paths already name this folder. Otherwise
 * one Parser rewrites each path setting (Apache, PHP, MySQL, web tool aliases and Python) to lie
 * under the install folder. It also copies the MySQL port into phpMyAdmin's configuration and
 * calls SaveChanges last.
 */
using System;
using MAMP.Utility;

namespace checkMAMPservers
{
    class Program
    {
        /// <summary>
        /// Prints the ports and document root of the install folder's configuration, and points its
        /// paths at this folder when they name another one.
        /// </summary>
        static void Main(string[] args)
        {
            string mampPath = Settings.GetBaseMampPath();
            Parser myparse = new Parser(mampPath + Constants.apacheconfpath, mampPath + Constants.mysqlconfpath);

            // These are printed before any rewrite, so they show the values the files held at
            // start.
            Console.WriteLine("Apache port: " + myparse.getApachePortFromConf());
            Console.WriteLine("MySQL port: " + myparse.GetMySQLPortFromConf());
            Console.WriteLine("Document root: " + myparse.getDocumentRootFromConf());

            if (myparse.IsCurrentMAMPPathValid())
            {
                Console.WriteLine("Configuration paths point to " + mampPath);
                return;
            }

            myparse.writeDocumentRootToConf(FileManager.ClearExcessBackSlashes(mampPath + "htdocs"));
            myparse.WriteServerRootToConf(FileManager.ClearExcessBackSlashes(mampPath + "\\bin\\apache"));

            // The PHP version is settled before the ini dir and extension dir below, because both
            // are named by it: a configured version equal to neither GetPhpMin() nor GetPhpMax()
            // is replaced by GetPhpMax().
            string phpversion = myparse.GetPHPversion();
            if (phpversion != myparse.GetPhpMin() && phpversion != myparse.GetPhpMax())
            {
                phpversion = myparse.GetPhpMax();
            }
            myparse.writePHPVersion(phpversion);
            myparse.writePHPIniDir(phpversion);

            myparse.WriteErrorLogPathToConf(FileManager.ClearExcessBackSlashes(mampPath + "\\logs\\apache_error.log"));
            myparse.WriteCustomLogPathToConf(FileManager.ClearExcessBackSlashes(mampPath + "logs\\access.log"));

            myparse.WritePHPErrorLogToConf(FileManager.ClearExcessBackSlashes(mampPath + Constants.mainlogsPath + "php_error.log"));
            myparse.WritePHPExtensionDirToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin\\php\\" + phpversion + "\\ext\\"));
            myparse.WritePHPSessionSavePathToConf(mampPath + "bin\\php\\sessions\\");

            myparse.WriteMySQLLogErrorToConf(FileManager.ClearExcessBackSlashes(mampPath + Constants.mainlogsPath + "mysql_error_log.err"));
            myparse.WriteMySQLBaseDirToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin\\mysql\\"));
            myparse.WriteMySQLDataDirToConf(FileManager.ClearExcessBackSlashes(mampPath + "db\\mysql\\"));

            myparse.WriteMAMPAliasToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin/MAMP/"));
            myparse.WritePHPMyAdminPathToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin/phpMyAdmin/"));
            myparse.WriteSQLiteManagerPathToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin/SQLiteManager/"));
            myparse.WritephpLiteAdminPathToConf(FileManager.ClearExcessBackSlashes(mampPath + "bin/phpLiteAdmin/"));

            myparse.writePythonHomePath();
            myparse.writePythonLibPath();

            // The port is read from my.ini and left unchanged there; only phpMyAdmin's copy of it
            // is written.
            myparse.WritemySQLPortToPhpMyAdminConf(myparse.GetMySQLPortFromConf());

            // Called once after all the writes, as the tests do before reading the files back with
            // a new Parser.
            myparse.SaveChanges();
            Console.WriteLine("Configuration paths rewritten to " + mampPath);
        }
    }
}

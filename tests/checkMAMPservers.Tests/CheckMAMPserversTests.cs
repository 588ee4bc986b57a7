/*
 * Runs the checkMAMPservers program in process and checks what it prints and writes, along with
 * the Parser rules it depends on. RunProgram invokes the entry point of Parser's assembly with no
 * arguments and returns the captured console text. The tests check that paths naming another
 * folder are rewritten once and not again. They also check how ports and PHP versions are read,
 * and that edits stay staged until SaveChanges.
 */
using System;
using System.IO;
using MAMP.Utility;
using Tests;
using Xunit;

namespace checkMAMPservers.Tests
{
    public class CheckMAMPserversTests
    {
        private static string RunProgram()
        {
            // Console.Out is swapped for a StringWriter for the call and restored in finally, so a
            // throwing entry point does not leave later output redirected.
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                typeof(Parser).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        private static Parser NewParser(string mampPath)
        {
            return new Parser(mampPath + Constants.apacheconfpath, mampPath + Constants.mysqlconfpath);
        }

        [Fact]
        public void RewritesPathsNamingAnotherFolderOnceAndPrintsPorts()
        {
            string mampPath = InstallFolder.Setup();
            // A freshly set up folder still names another install path, so the program has
            // something to rewrite.
            Assert.False(NewParser(mampPath).IsCurrentMAMPPathValid());

            string first = RunProgram();

            Assert.Contains("Apache port: 8888", first);
            Assert.Contains("MySQL port: 8889", first);
            // The printed document root is the value read before the rewrite, hence the other
            // folder's path.
            Assert.Contains("Document root: C:\\MAMP\\htdocs", first);
            Assert.Contains("rewritten", first);
            Parser parser = NewParser(mampPath);
            Assert.True(parser.IsCurrentMAMPPathValid());
            Assert.StartsWith(mampPath, parser.getDocumentRootFromConf());
            Assert.StartsWith(mampPath, parser.GetMySQLDataDirFromConf());
            // Neither the phpMyAdmin configuration nor my.ini may keep the old folder's path.
            Assert.DoesNotContain("C:/MAMP", File.ReadAllText(mampPath + Constants.phpMyAdminFolder + "config.inc.php") + File.ReadAllText(mampPath + Constants.mysqlconfpath));

            // A second run must report no rewrite and leave httpd.conf byte for byte unchanged,
            // which shows the rewrite happens only once.
            string httpdconf = File.ReadAllText(mampPath + Constants.apacheconfpath);
            Assert.DoesNotContain("rewritten", RunProgram());
            Assert.Equal(httpdconf, File.ReadAllText(mampPath + Constants.apacheconfpath));
        }

        [Fact]
        public void ParserReadsPortsAndPHPVersionsByItsRules()
        {
            string mampPath = InstallFolder.Setup();
            string conf = mampPath + Constants.apacheconfpath;
            Parser parser = NewParser(mampPath);

            // The current version and the minimum and maximum come back as folder-style names.
            Assert.Equal("php5.6.40", parser.GetPHPversion());
            Assert.Equal("php5.4.45", parser.GetPhpMin());
            Assert.Equal("php5.6.40", parser.GetPhpMax());
            Assert.Equal("8889", parser.GetMySQLPortFromConf());
            // the caller names the php.ini here; the Nginx text is loaded all the same
            Assert.Equal(7888, new Parser(conf, mampPath + Constants.mysqlconfpath, mampPath + @"conf\php5.4.45\php.ini").getNginxListenPort());

            // Listen counts only after a line break, so a commented or first-line Listen does not.
            File.WriteAllText(conf, "Listen 81\n#Listen 82\n" + File.ReadAllText(conf).Replace("\nListen 8888", "\nListen 0080"));
            // Only the Listen line that follows a line break is taken, and its leading zeros are
            // dropped: "Listen 0080" yields "80".
            Assert.Equal("80", NewParser(mampPath).getApachePortFromConf());
            File.WriteAllText(conf, "Listen 81\n#Listen 82\n");
            // A file with no qualifying Listen line gives an empty port and also an empty PHP
            // version.
            Assert.Equal(string.Empty, NewParser(mampPath).getApachePortFromConf());
            Assert.Equal(string.Empty, NewParser(mampPath).GetPHPversion());
        }

        [Fact]
        public void SaveChangesWritesStagedTextOnly()
        {
            string mampPath = InstallFolder.Setup();
            Parser parser = NewParser(mampPath);

            // The int overload stages the port, and the file on disk still shows 8888 until
            // SaveChanges.
            parser.writeApachePortToConf(8080);
            parser.writeMySQLPortToConf(3307);
            Assert.Contains("Listen 8888", File.ReadAllText(mampPath + Constants.apacheconfpath));

            parser.SaveChanges();

            Parser saved = NewParser(mampPath);
            Assert.Equal("8080", saved.getApachePortFromConf());
            Assert.Equal("3307", saved.GetMySQLPortFromConf());

            string documentRoot = saved.getDocumentRootFromConf();
            // The string overload reports success with true. Saving again must change only the
            // port, so the document root read before the save still matches.
            Assert.True(saved.writeApachePortToConf("8081"));
            saved.SaveChanges();
            Assert.Equal("8081", NewParser(mampPath).getApachePortFromConf());
            Assert.Equal(documentRoot, NewParser(mampPath).getDocumentRootFromConf());
        }
    }
}

/*
 * Static helpers for reading and writing text files, reshaping Windows path strings, copying and
 * deleting folders, hashing files, reading version numbers and access rules, and turning
 * exceptions into text. Many of the I/O wrappers swallow exceptions and report failure as false,
 * an empty string or an empty list, while others let them propagate. The path helpers build on
 * each other: ChangeSlashToBackSlash and ClearExcessBackSlashes feed CheckAndCreateRootedPath,
 * which FixApacheDirectoryPath and GetDirectoryPath call, and CreateOnlyFullPathNoFileName wraps
 * CreateFullPath. Several methods join Settings.GetBaseMampPath to a relative name by plain
 * concatenation, with no separator added. The two public static fields are the only shared state.
 */
using OSDetails = stopProcessesMAMP.OSDetails;
using MAMP.Helpers;
using MAMP.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;

namespace MAMP.Utility {
  public class FileManager {
    public delegate void MessageRequest(string message);

    public static string dtafile;
    /// <summary>
    /// Starts true and is cleared by the first failure in GetAllFileNamesFromDirectoryWithFileMask,
    /// so only that first failure in the process is written to the log.
    /// </summary>
    public static bool testOnlyOnceMySQLPIDFileException = true;

    /// <summary>
    /// Any failure, such as a missing file, an unreadable file or a bad path, yields an empty
    /// string. Callers therefore cannot tell an empty file from a missing one.
    /// </summary>
    public static string LoadTextFromFile(string filename) {
      try {
        using (StreamReader reader = new StreamReader(filename)) {
          return reader.ReadToEnd();
        }
      } catch (Exception e) {
      }

      return string.Empty;
    }

    /// <summary>
    /// Directory creation failures and write failures both propagate to the caller. The string
    /// passed on only has to be non-null to make the inner overload rethrow.
    /// </summary>
    public static bool SaveTextToFileThrowException(string filename, string text, bool DoCreatePaths) {
      if (DoCreatePaths) {
        //double check that the file has a path
        string path = Path.GetDirectoryName(filename);
        if (!Directory.Exists(path)) {
          Directory.CreateDirectory(path);
        }
      }

      return SaveTextToFile(filename, text, "throw exceptions");
    }

    /// <summary>
    /// Same as the throwing variant, but every failure, including directory creation, is caught and
    /// reported as false.
    /// </summary>
    public static bool SaveTextToFile(string filename, string text, bool DoCreatePaths) {
      try {
        if (DoCreatePaths) {
          //double check that the file has a path
          string path = Path.GetDirectoryName(filename);
          if (!Directory.Exists(path)) {
            Directory.CreateDirectory(path);
          }
        }

        return SaveTextToFile(filename, text);
      } catch (Exception e) {
      }

      return false;
    }

    /// <summary>
    /// Overwrites the whole file. Any non-null throwexc, whatever its text, turns the swallowed
    /// failure into a rethrow. With null, failure just returns false.
    /// </summary>
    public static bool SaveTextToFile(string filename, string text, string throwexc = null) {
      try {
        System.IO.File.WriteAllText(filename, text);
        return true;
      } catch (Exception e) {
        if (throwexc != null) {
          throw e;
        }
      }

      return false;
    }

    /// <summary>
    /// File.AppendAllText creates the file when it is missing. Any failure returns false.
    /// </summary>
    public static bool AppendTextToFile(string filename, string text) {
      try {
        File.AppendAllText(filename, text);
        return true;
      } catch (Exception e) {
      }

      return false;
    }

    /// <summary>
    /// For example, "C:\a" becomes "C:\a\", while "C:\a\" is returned unchanged.
    /// </summary>
    public static string FixPathIfNotFinishedWithSlash(string path) {
      if (!path.EndsWith("\\")) {
        path += "\\";
      }

      return path;
    }

    /// <summary>
    /// A rooted path is normalised and returned as is. Anything else is appended to baseroot.
    /// Example: "C:/x//y" gives "C:\x\y"; "conf/a.conf" with base "C:\M" gives "C:\M\conf\a.conf".
    /// "\conf" counts as rooted on Windows, but because it starts with a backslash it is joined as
    /// well, giving "C:\M\conf".
    /// </summary>
    public static string CheckAndCreateRootedPath(string filename, string baseroot) {
      if (Path.IsPathRooted(filename)) {
        string fixslashes = ClearExcessBackSlashes(ChangeSlashToBackSlash(filename));
        if (!fixslashes.StartsWith("\\")) {
          return fixslashes;
        }
      }

      //do special fix ups
      string basefile = ChangeSlashToBackSlash(baseroot + "\\" + filename);

      basefile = ClearExcessBackSlashes(basefile);

      return basefile;
    }

    /// <summary>
    /// Trailing backslashes are trimmed before the path is resolved against baseroot, so "C:\MAMP
    /// PRO\\" is passed on as "C:\MAMP PRO".
    /// </summary>
    public static string FixApacheDirectoryPath(string filename, string baseroot) {
      string path = filename;
      //remove any \\ at the end of the string
      if (path.EndsWith("\\")) {

        // remove all \ at the end to make a valid apache path
        // C:\MAMP PRO\ > C:\MAMP PRO
        // C:\MAMP PRO\\ > C:\MAMP PRO
        // C:\MAMP PRO\\\ > C:\MAMP PRO

        bool repeat = true;
        while (repeat) {
          int lastindex = path.LastIndexOf("\\");
          // LastIndexOf finds the final character here because EndsWith holds. Requiring an index
          // above zero keeps a lone leading backslash, so "\" is never reduced to an empty string.
          if (lastindex > 0 && path.EndsWith("\\")) {
            //remove last \ only
            path = path.Remove(lastindex, 1);
          } else {
            repeat = false;
          }
        }
      }

      // Runs after trimming, so a relative result is joined to baseroot with a single separator.
      path = CheckAndCreateRootedPath(path, baseroot);

      return path;
    }

    /// <summary>
    /// Longer runs are replaced first, so any run of two to four forward slashes becomes a single
    /// backslash. For example, "a//b/c" becomes "a\b\c".
    /// </summary>
    public static string ChangeSlashToBackSlash(string path) {
      string newpath = path.Replace("////", "\\");
      newpath = newpath.Replace("///", "\\");
      newpath = newpath.Replace("//", "\\");
      newpath = newpath.Replace("/", "\\");

      return newpath;
    }

    /// <summary>
    /// The mirror of ChangeSlashToBackSlash: runs of up to four backslashes become one forward
    /// slash, so "C:\\x\y" becomes "C:/x/y".
    /// </summary>
    public static string ChangeBackSlashToSlash(string path) {
      string newpath = path.Replace("\\\\\\\\", "/");
      newpath = newpath.Replace("\\\\\\", "/");
      newpath = newpath.Replace("\\\\", "/");
      newpath = newpath.Replace("\\", "/");

      return newpath;
    }


    /// <summary>
    /// Longest runs first, so runs of backslashes collapse to one: "C:\\a\\\b" becomes "C:\a\b".
    /// The collapse also applies to a leading double backslash.
    /// </summary>
    public static string ClearExcessBackSlashes(string path) {
      string newpath = path.Replace(@"\\\\\", @"\");
      newpath = newpath.Replace(@"\\\\", @"\");
      newpath = newpath.Replace(@"\\\", @"\");
      newpath = newpath.Replace(@"\\", @"\");

      return newpath;
    }

    /// <summary>
    /// Runs of two to four forward slashes become one: "a///b" becomes "a/b".
    /// </summary>
    public static string ClearExcessSlashes(string path) {
      string newpath = path.Replace(@"////", @"/");
      newpath = newpath.Replace(@"///", @"/");
      newpath = newpath.Replace(@"//", @"/");
      return newpath;
    }

    /// <summary>
    /// Drops every backslash after collapsing, so "a\\b\c" becomes "abc".
    /// </summary>
    public static string ClearExcessBackSlashesToEmpty(string path) {
      string newpath = ClearExcessBackSlashes(path);
      newpath = newpath.Replace(@"\", @"");
      return newpath;
    }

    /// <summary>
    /// Drops every forward slash after collapsing, so "a//b/c" becomes "abc".
    /// </summary>
    public static string ClearExcessSlashesToEmpty(string path) {
      string newpath = ClearExcessSlashes(path);
      newpath = newpath.Replace(@"/", @"");
      return newpath;
    }

    public static void ShellOpenTextFile(string pathfile) {
      System.Diagnostics.Process.Start(pathfile);
    }

    /// <summary>
    /// Takes the root of the SystemRoot variable, so "C:\Windows" yields "C:\".
    /// </summary>
    public static string GetSystemDrive() {
      return Path.GetPathRoot(Environment.GetEnvironmentVariable("SystemRoot"));
    }

    public static string GetWindowsDirectory() {
      return Environment.GetEnvironmentVariable("windir");
    }

    /// <summary>
    /// Returns false on any failure, including an existing target when overwrite is false.
    /// </summary>
    public static bool CopyFile(string sourcefile, string destfile, bool overwrite) {
      try {
        File.Copy(sourcefile, destfile, overwrite);
        return true;
      } catch (Exception ex) {
      }

      return false;
    }

    public static void CopyAllFilesFromSourceToDestination(string sourcedir, string destdir) {
      var source = new DirectoryInfo(sourcedir);
      var target = new DirectoryInfo(destdir);
      CopyFolder(source, target, false);
    }
    public static void CopyAllFilesFromSourceToDestination(string sourcedir, string destdir, bool overwrite) {
      var source = new DirectoryInfo(sourcedir);
      var target = new DirectoryInfo(destdir);
      CopyFolder(source, target, overwrite);
    }

    /// <summary>
    /// Depth first: each subfolder is mirrored by CreateSubdirectory and copied recursively before
    /// the files at this level are copied. With overwrite false, an existing target file makes
    /// FileInfo.CopyTo throw, and that exception ends the whole copy.
    /// </summary>
    public static void CopyFolder(DirectoryInfo source, DirectoryInfo target, bool overwrite) {
      foreach (DirectoryInfo dir in source.GetDirectories())
        CopyFolder(dir, target.CreateSubdirectory(dir.Name), overwrite);
      foreach (FileInfo file in source.GetFiles())
        file.CopyTo(Path.Combine(target.FullName, file.Name), overwrite);
    }

    /// <summary>
    /// Returns only the folder name, not the full path, with a numeric suffix added until it is
    /// unused. If "site" and "site_1" exist under documentroot, the result is "site_2".
    /// </summary>
    public static string GetNewDirectoryForInstallingPackage(string documentroot, string sitepath) {
      int exists = 0;
      bool finddir = true;
      string find = sitepath;
      string finddirname = documentroot + "\\" + find;
      while (finddir) {
        //check if the directory exists
        //if it does exist then loop
        if (!Directory.Exists(finddirname)) {
          finddir = false;
        } else {
          exists++;
          find = sitepath + "_" + exists.ToString();
          finddirname = documentroot + "\\" + find;
        }
      }

      return find;
    }

    public static string CleanConfigFileTextFromExccess(string text) {
      // The lazy pattern removes each marker-wrapped span separately, from the prefix to the
      // nearest suffix. Because "." does not match a newline, spans that cross lines stay.
      return System.Text.RegularExpressions.Regex.Replace(text, @"MAMP_(.*?)_MAMP", String.Empty);
    }

    //Code to check sites and create if not exist
    public static bool CheckAndCreateDirectory(string path, bool isHosts, string mampPath) {
      try {
        path = ClearExcessBackSlashes(path);
        if (!Directory.Exists(path)) {
          Directory.CreateDirectory(path);

          if (isHosts && !string.IsNullOrEmpty(mampPath)) {
            string source = mampPath + "\\" + Constants.vhostfilesfolder;
            CopyAllFilesFromSourceToDestination(source, path);
          }
        }
        return true;
      } catch (Exception ex) {
        throw ex;
      }
    }

    /// <summary>
    /// Unlike DeleteDirectory, slashes are not normalised and delete failures propagate. A missing
    /// directory returns false.
    /// </summary>
    public static bool RemoveDirectory(string path) {
      if (Directory.Exists(path)) {
        Directory.Delete(path, true);
        return true;
      }

      return false;
    }

    /// <summary>
    /// False covers both a missing file and a failed delete.
    /// </summary>
    public static bool DeleteFile(string path) {
      try {
        path = ClearExcessBackSlashes(path);
        if (File.Exists(path)) {
          File.Delete(path);
          return true;
        }
      } catch (Exception ex) {
      }

      return false;
    }

    // delete a directory and all subdirectories and files in that directory
    public static bool DeleteDirectory(string path) {
      try {
        path = ClearExcessBackSlashes(path);
        if (Directory.Exists(path)) {
          Directory.Delete(path, true);
          return true;
        }
      } catch (Exception ex) {
      }

      return false;
    }

    public static bool DirectoryExists(string path) {
      if (Directory.Exists(path)) {
        return true;
      }

      return false;
    }

    public static bool FileExists(string filename) {
      if (File.Exists(filename)) {
        return true;
      }

      return false;
    }

    /// <summary>
    /// A relative name is appended straight onto the base path, which therefore has to carry its
    /// own trailing separator.
    /// </summary>
    public static bool FileExistsInMampFolder(string filename) {
      if (!Path.IsPathRooted(filename)) {
        filename = Settings.GetBaseMampPath() + filename;
      }

      return FileExists(filename);

    }

    /// <summary>
    /// For example, "conf\a.conf" with base "C:\M" resolves to "C:\M\conf\a.conf" and returns
    /// "C:\M\conf".
    /// </summary>
    public static string GetDirectoryPath(string path, string basepath) {
      string newpath = CheckAndCreateRootedPath(path, basepath);
      return Path.GetDirectoryName(newpath);
    }

    public static string GetFileNameFromPath(string filename) {
      return System.IO.Path.GetFileName(filename);
    }

    /// <summary>
    /// Trace: basepath "conf", additionalFilename "httpd.conf", mainpath "C:\M\". A backslash is
    /// added to give "conf\", the file name is then empty so the name is appended, giving
    /// "conf\httpd.conf", and since "conf\" is not rooted the result is "C:\M\conf\httpd.conf".
    /// With fileispresent true, no backslash is added, so "conf\a.conf" keeps its own name.
    /// </summary>
    public static string CreateFullPath(string basepath, string additionalFilename, string mainpath, bool fileispresent = false) {
      if (!basepath.EndsWith(@"\") && !fileispresent) {
        basepath = basepath + @"\";
      }

      string fullpath = basepath;

      string filename = GetFileNameFromPath(basepath);

      if (string.IsNullOrEmpty(mainpath)) {
        mainpath = Settings.GetBaseMampPath();
      }

      if (string.IsNullOrEmpty(filename) || string.IsNullOrWhiteSpace(filename)) {
        //if filename is missing, then add the filename to the path first
        basepath = basepath + additionalFilename;
      }

      // Rootedness is tested on fullpath, which still holds basepath from before the file name was
      // appended.
      if (!Path.IsPathRooted(fullpath)) {
        fullpath = mainpath + basepath;
      } else {
        fullpath = basepath;
      }

      return fullpath;
    }

    /// <summary>
    /// Passes fileispresent true, so the last segment of basepath is treated as a file name and cut
    /// off. "logs\error.log" under "C:\M\" gives "C:\M\logs\".
    /// </summary>
    public static string CreateOnlyFullPathNoFileName(string basepath, string additionalFilename, string mainpath) {
      string fullpath = CreateFullPath(basepath, additionalFilename, mainpath, true);
      string filename = GetFileNameFromPath(fullpath);

      // Only the file name at the end is cut off.
      fullpath = fullpath.Substring(0, fullpath.Length - filename.Length);

      return fullpath;
    }

    /// <summary>
    /// "error" becomes "error.log"; "error.txt" stays as it is.
    /// </summary>
    public static string CreateLogNameForFilename(string filename) {
      if (Path.HasExtension(filename)) {
        return filename;
      }

      filename = filename + ".log";
      return filename;
    }

    /// <summary>
    /// A relative filename is concatenated to basepath without a separator. unixStyle turns
    /// backslashes into forward slashes, so "C:\M\logs\a.log" becomes "C:/M/logs/a.log".
    /// </summary>
    public static string CreateLogFilePathFromFilePath(string basepath, string filename, bool unixStyle) {
      string fullfilename = string.Empty;

      if (Path.IsPathRooted(filename)) {
        fullfilename = filename;
      } else {
        fullfilename = basepath + filename;
      }

      if (unixStyle) {
        fullfilename = ChangeBackSlashToSlash(fullfilename);
      }

      return fullfilename;
    }

    /// <summary>
    /// Produces 32 lowercase hex characters with the hyphens removed.
    /// </summary>
    public static string GetFileMD5Checksum(string filename) {
      using (var md5 = MD5.Create()) {
        using (var stream = File.OpenRead(filename)) {
          return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
        }
      }
    }

    /// <summary>
    /// Steps and offsets must stay exactly as they are, since any change alters the output. The
    /// 32-character digest plus its reverse makes 64 characters; partial1 is characters 19 to 42 of
    /// that. The final value is 40 hex characters of SHA-1 followed by those 24, 64 characters in
    /// all.
    /// </summary>
    public static string CalculateExtrasFileHash(string filename) {
      //this code calculates a hash that needs to mirror any changes in the MAMPPackage server hash 
      string md5string = GetFileMD5Checksum(filename);
      string md5reverse = new
      string(md5string.ToCharArray().Reverse().ToArray());

      // we need to do a partial string as well.

      string combo1 = md5string + md5reverse;
      string partial1 = combo1.Substring(19, 24);
      StringBuilder builder = new StringBuilder(combo1);

      builder.Append('\n');

      // sha1 of encoded ascii6 needs to have \n attached

      string sha1 = SHA1HashStringForUTF8String(builder.ToString());

      string final = sha1 + partial1;

      return final;
    }

    /// <summary>
    /// Hex is lowercase, 40 characters for SHA-1.
    /// </summary>
    public static string SHA1HashStringForUTF8String(string s) {
      byte[] bytes = Encoding.UTF8.GetBytes(s);

      var shaM = SHA1.Create();

      //compute hash from the bytes of text
      byte[] hash = shaM.ComputeHash(bytes);
      return HexStringFromBytes(hash);
    }

    /// <summary>
    /// Each byte becomes two lowercase digits, so 0x0A gives "0a".
    /// </summary>
    public static string HexStringFromBytes(byte[] bytes) {
      var sb = new StringBuilder();
      foreach (byte b in bytes) {
        var hex = b.ToString("x2");
        sb.Append(hex);
      }
      return sb.ToString();
    }

    /// <summary>
    /// Returns bare folder names, not full paths. Failures propagate.
    /// </summary>
    public static List<string> GetAllDirectoryNamesFromDirectory(string sourcedir) {
      List<string> result = new List<string>();

      foreach (string dir in Directory.GetDirectories(sourcedir)) {
        string dirname = Path.GetFileName(dir);
        result.Add(dirname);
      }

      return result;
    }

    /// <summary>
    /// Any failure is swallowed and returns whatever names were gathered, often none.
    /// </summary>
    public static List<string> GetAllFileNamesFromDirectoryWithFileMask(string sourcedir, string filemask = "*.*") {
      List<string> result = new List<string>();

      try {
        foreach (string file in Directory.GetFiles(sourcedir, filemask)) {

          string filename = Path.GetFileName(file);
          result.Add(filename);
        }
      } catch (Exception e) {
        if (testOnlyOnceMySQLPIDFileException) {
          testOnlyOnceMySQLPIDFileException = false;

          SimpleLogger.Add2LogDirectly("Error in GetAllFileNamesFromDirectoryWithFileMask.");
          ICollection<string> messages = FileManager.GetAllMessagesFromExceptionAndInnerException(e);
          foreach (string message in messages) {
            SimpleLogger.Add2LogDirectly(message);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Turns php-prefixed folder names under bin\php into numeric keys so versions can be ordered.
    /// Digits before the last dot form the integer part and the digits after it, padded to two,
    /// form the fraction. "php7.4.33" yields 74.33, "php5.6.9" yields 56.09, so a patch level of 10
    /// sorts above 9.
    /// </summary>
    public static Dictionary<double, string> PHPVersionsFromDirectory(bool descending) {
      //read directory names from the php dir in bin
      List<string> alldirs = GetAllDirectoryNamesFromDirectory(Settings.GetBaseMampPath() + @"bin\php\");

      SimpleLogger.Add2LogDirectly("GetAllDirectoryNamesFromDirectory count:" + alldirs.Count.ToString());

      Dictionary<double, string> PHPVerionsDict = new Dictionary<double, string>();

      OSDetails osversion = MAMP.Helpers.SytemInformation.GetOSDetails();

      foreach (string dir in alldirs) {
        //for 5.3, 5.4 we need to filter based on length
        // anything greater than 3 and ending with a \d
        if (dir.StartsWith("php") && dir.Length > 3 && Char.IsNumber(Char.Parse(dir.Substring((dir.Length - 1), 1)))) {
          string versionDigit = dir.Substring(3, 1);
          int result = 0;
          bool success = Int32.TryParse(versionDigit, out result);
          if (success) {

            // A name with ".ini" is cut at that point, so only the part before it is parsed.
            int iniIndex = dir.IndexOf(".ini");
            String versiontext = "";
            if (iniIndex > 0) {
              versiontext = dir.Substring(0, iniIndex);
            } else {
              versiontext = dir;
            }

            string major = "";
            string minor = "";

            bool afterfirstdot = false;
            // Walks right to left and stops before index 0. The first dot moves the digits
            // collected so far into major; later dots and all non-digits are skipped, so "7" and
            // "4" join into "74".
            for (int i = (versiontext.Length - 1); i > 0; i--) {
              string c = versiontext.Substring(i, 1);
              if (c == "." && afterfirstdot == false) {
                afterfirstdot = true;
                major = minor;
                minor = "";
              } else if (c == ".") {
                //ignore
              } else {
                int digit = 0;
                bool isnum = Int32.TryParse(c, out digit);
                if (isnum) {
                  minor = digit.ToString() + minor;
                }
              }
            }

            // Pads a one-digit patch level, so "9" becomes "09" and the key reads 56.09 rather
            // than 56.9.
            if (major.Length < 2) {
              major = "0" + major;
            }

            //major is the very last part of the string
            //check its less than 2
            //if it it, then we need to add a leading zero

            string finalven = minor + "." + major;

            SimpleLogger.Add2LogDirectly("final string:" + finalven);

            //add to dictionary

            CultureInfo cultureen = new CultureInfo("en");
            double finald = System.Convert.ToDouble(finalven, cultureen);
            SimpleLogger.Add2LogDirectly("finald:" + finald.ToString());

            // A second folder with the same key is logged and skipped; the first one listed stays.
            if (PHPVerionsDict.ContainsKey(finald)) {
              SimpleLogger.Add2LogDirectly("There is more than one PHP version with the same name. Please remove the same PHP version number folder." + finald.ToString());
              continue;
            }

            // Without VistaOrNewer, only keys below 55.0 (versions before 5.5) are kept.
            if (osversion.VistaOrNewer) {
              //add all versions
              PHPVerionsDict.Add(finald, dir);
            } else {
              // must be  XP/2003 
              if (finald < 55.0) {
                PHPVerionsDict.Add(finald, dir); //less than 5.5                  
              }
            }
          }
        }
      }


      SimpleLogger.Add2LogDirectly("PHPVerionsDict count:" + PHPVerionsDict.Count.ToString());

      // The query is deferred; when descending is set it is replaced before anything is
      // enumerated.
      var myList = PHPVerionsDict.OrderBy(pair => pair.Key);

      if (descending) {
        myList = PHPVerionsDict.OrderByDescending(pair => pair.Key);
      }

      // add new list to a new dictionary

      Dictionary<double, string> PHPVerionsDictFinal = new Dictionary<double, string>();


      // Pairs are inserted in sorted order into a fresh dictionary, which is what callers
      // enumerate.
      foreach (KeyValuePair<double, string> pair in myList) {
        SimpleLogger.Add2LogDirectly(String.Format("{0}: {1}", pair.Key, pair.Value));
        PHPVerionsDictFinal.Add(pair.Key, pair.Value);
      }

      SimpleLogger.Add2LogDirectly("PHPVerionsDictFinal count:" + PHPVerionsDictFinal.Count.ToString());

      return PHPVerionsDictFinal;
    }

    /// <summary>
    /// Uses ascending order and drops the "php" prefix, so "php7.4.33" is stored as "7.4.33". The
    /// source only holds php-prefixed names, so every entry is kept.
    /// </summary>
    public static Dictionary<double, string> GetPHPVersionsFromDirectoryNoPhpPrefix() {
      SimpleLogger.Add2LogDirectly("GetPHPVersionsFromDirectoryNoPhpPrefix");
      Dictionary<double, string> PHPVerionsDict = PHPVersionsFromDirectory(false);

      Dictionary<double, string> PHPVerionsDictFinal = new Dictionary<double, string>();

      foreach (KeyValuePair<double, string> pair in PHPVerionsDict) {
        SimpleLogger.Add2LogDirectly("php version: " + pair.Key + " value: " + pair.Value);
        //remove just the first three characters php for conf file
        if (pair.Value.StartsWith("php")) {
          string phpversion = pair.Value.Substring(3, (pair.Value.Length - 3));
          PHPVerionsDictFinal.Add(pair.Key, phpversion);
        }
      }

      return PHPVerionsDictFinal;
    }

    public static bool DoesDirectoryContainFiles(string path) {
      if (!Directory.Exists(path)) {
        return false;
      }

      // Searches all subfolders and stops at the first file found. Folders that hold only empty
      // subfolders count as empty.
      return Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories).Any();
    }

    /// <summary>
    /// Gives "major.minor.build", for example "5.2.3", or null when no assembly is passed.
    /// </summary>
    public static string GetMAMPFileVersion(Assembly assemb) {
      string versionText = null;
      if (assemb != null) {
        FileVersionInfo version = FileVersionInfo.GetVersionInfo(assemb.Location);
        versionText = String.Format("{0}.{1}.{2}", version.FileMajorPart.ToString(), version.FileMinorPart.ToString(), version.FileBuildPart.ToString());
      }

      return versionText;
    }

    public static double GetMAMPFileVersionAsDouble(Assembly assemb) {
      string versionText = null;
      if (assemb != null) {
        FileVersionInfo version = FileVersionInfo.GetVersionInfo(assemb.Location);
        versionText = String.Format("{0}.{1}{2}", version.FileMajorPart.ToString(), version.FileMinorPart.ToString(), version.FileBuildPart.ToString("00"));
      }

      CultureInfo cultureen = new CultureInfo("en");
      return System.Convert.ToDouble(versionText, cultureen);
    }

    public static string GetMAMPBuildVersion(Assembly assemb) {
      string versionText = null;
      if (assemb != null) {
        FileVersionInfo version = FileVersionInfo.GetVersionInfo(assemb.Location);
        versionText = String.Format("{0}.{1}.{2}.{3}", version.FileMajorPart.ToString(), version.FileMinorPart.ToString(), version.FileBuildPart.ToString(), version.FilePrivatePart.ToString());
      }

      return versionText;
    }

    /// <summary>
    /// number is -1 when the file is empty or unreadable. If the text is present but not an
    /// integer, TryParse sets it to 0 and the result is false. Surrounding whitespace such as a
    /// trailing newline is allowed.
    /// </summary>
    public static bool ReadFileAndConvertToInt(string path, out int number) {
      String text = LoadTextFromFile(path);
      number = -1;
      if (!String.IsNullOrEmpty(text)) {
        return Int32.TryParse(text, out number);
      }

      return false;
    }

    /// <summary>
    /// Like CheckAndCreateRootedPath, but relative names keep their slashes, and a name starting
    /// with a backslash is joined without an extra separator: "\logs" with base "C:\M" gives
    /// "C:\M\logs".
    /// </summary>
    public static string CreatePathFromRelativePath(string filename, string baseroot) {
      if (Path.IsPathRooted(filename)) {
        //better check to see if does not start with one slash
        if (!filename.StartsWith(@"\")) {
          return ClearExcessBackSlashes(ChangeSlashToBackSlash(filename));
        }
      }

      if (filename.StartsWith(@"\")) {
        filename = ClearExcessBackSlashes(baseroot + filename);
      } else {
        filename = ClearExcessBackSlashes(baseroot + @"\" + filename);
      }

      return filename;
    }

    public static string FixIconPathFileName(string filePath) {
      // Both tests are case-sensitive, so a path with ".EXE" is left as it is.
      if (!filePath.EndsWith(".exe") && filePath.Contains(".exe")) {
        int indexOf = filePath.IndexOf(".exe");
        // Cuts everything after the first ".exe", so "C:\a.exe,0" becomes "C:\a.exe". A path
        // without ".exe" is kept as it is.
        filePath = filePath.Substring(0, indexOf + 4);
      }

      return filePath;
    }

    /// <summary>
    /// Only access rules whose SID is among the current token's groups are considered. The result
    /// is true at the first Allow rule granting every requested bit. An empty path or any failure
    /// reading the rules gives false.
    /// </summary>
    public static bool DirectoryHasPermission(string DirectoryPath, FileSystemRights AccessRight) {
      if (string.IsNullOrEmpty(DirectoryPath)) {
        return false;
      }

      try {
        AuthorizationRuleCollection rules = Directory.GetAccessControl(DirectoryPath).GetAccessRules(true, true, typeof(SecurityIdentifier));
        WindowsIdentity identity = WindowsIdentity.GetCurrent();

        foreach (FileSystemAccessRule rule in rules) {
          if (identity.Groups.Contains(rule.IdentityReference)) {
            if ((AccessRight & rule.FileSystemRights) == AccessRight) {
              if (rule.AccessControlType == AccessControlType.Allow)
                return true;
            }
          }
        }
      } catch {
      }
      return false;
    }

    /// <summary>
    /// Reports the rights of the first rule that names one of the current token's groups, whether
    /// allow or deny. With no match, an empty path or a failure, success is false and rights keeps
    /// its ExecuteFile placeholder.
    /// </summary>
    public static PermissionData DirectoryHasPermission(string DirectoryPath) {
      PermissionData returndata = new PermissionData();
      returndata.success = false;
      returndata.rights = FileSystemRights.ExecuteFile;

      if (string.IsNullOrEmpty(DirectoryPath)) {
        return returndata;
      }

      try {
        AuthorizationRuleCollection rules = Directory.GetAccessControl(DirectoryPath).GetAccessRules(true, true, typeof(SecurityIdentifier));
        WindowsIdentity identity = WindowsIdentity.GetCurrent();

        foreach (FileSystemAccessRule rule in rules) {
          if (identity.Groups.Contains(rule.IdentityReference)) {
            returndata.success = true;
            returndata.rights = rule.FileSystemRights;
            return returndata;
          }
        }
      } catch {
      }
      return returndata;
    }

    /// <summary>
    /// "C:\x" is absolute; "\x" is rooted but returns false because it starts with a backslash.
    /// </summary>
    public static bool IsPathAbsolute(string filename) {
      if (Path.IsPathRooted(filename)) {
        //better check to see if does not start with one slash
        if (!filename.StartsWith(@"\")) {
          return true;
        }
      }

      return false;
    }

    public static bool CheckIfProIsInstalled() {
      string proPath = Settings.GetBaseMampPath() + @"MAMPPRO.exe";
      if (File.Exists(proPath)) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// The config file is opened relative to the process's current directory. DataSet.ReadXml
    /// infers a table named "add" from the add elements. The first row whose key matches exactly
    /// gives the value; no match gives null.
    /// </summary>
    public static string GetValueFromMAMPAppConfFile(string key) {
      DataSet ds = new DataSet();
      ds.ReadXml("MAMP.exe.config");
      DataTable dt = ds.Tables["add"];

      foreach (DataRow row in dt.Rows) {
        string rkey = row["key"].ToString();
        string value = row["value"].ToString();
        if (rkey == key) {
          return value;
        }
      }

      return null;
    }

    /// <summary>
    /// Scans backwards from the end, one character width at a time, for tokenSeparator. At the
    /// match that brings the count to numberOfTokens, the text after that separator is returned.
    /// Example: "a\nb\nc\n" with 2 and "\n" finds the final newline, then the one before "c", and
    /// returns "c\n". With fewer separators the whole file is returned.
    /// </summary>
    public static string ReadEndTokens(String path, Int64 numberOfTokens, System.Text.Encoding encoding, string tokenSeparator) {
      // The character width is taken from the encoding, for example 1 byte for UTF-8 and 2 for
      // UTF-16.
      int sizeOfChar = encoding.GetByteCount("\n");
      byte[] buffer = encoding.GetBytes(tokenSeparator);

      if (!File.Exists(path))
        throw new FileNotFoundException("File " + path + " does not exist!");

      using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
        Int64 tokenCount = 0;
        Int64 endPos = fs.Length;

        for (Int64 pos = sizeOfChar; pos < endPos; pos += sizeOfChar) {
          fs.Seek(-pos, SeekOrigin.End);
          fs.Read(buffer, 0, buffer.Length);

          if (encoding.GetString(buffer) == tokenSeparator) {
            tokenCount++;

            if (tokenCount == numberOfTokens) {
              // Reading the separator has left the position just past it, so this buffer holds
              // exactly the text that follows.
              byte[] returnBuffer = new byte[fs.Length - fs.Position];
              fs.Read(returnBuffer, 0, returnBuffer.Length);

              return encoding.GetString(returnBuffer);
            }
          }
        }

        // handle case where number of tokens in file is less than numberOfTokens
        fs.Seek(0, SeekOrigin.Begin);
        buffer = new byte[fs.Length];
        fs.Read(buffer, 0, buffer.Length);

        return encoding.GetString(buffer);
      }
    }

    /// <summary>
    /// Covers the outer exception and one level of inner exception. A null exception gives an empty
    /// collection, and a stack trace is absent when the exception was never thrown.
    /// </summary>
    public static ICollection<string> GetAllMessagesFromExceptionAndInnerException(Exception e) {
      ICollection<string> messages = new System.Collections.Generic.List<string>();

      if (e != null) {
        messages.Add("Main Exception:");
        if (e.Message != null) {
          messages.Add(e.Message);
        }
        if (e.StackTrace != null) {
          messages.Add(e.StackTrace);
        }
        if (e.InnerException != null) {
          messages.Add("InnerException Exception:");
          if (e.InnerException.Message != null) {
            messages.Add(e.InnerException.Message);
          }
          if (e.InnerException.StackTrace != null) {
            messages.Add(e.InnerException.StackTrace);
          }
        }
      }

      return messages;
    }

    /// <summary>
    /// Joins the lines from the Raw variant, one per line. Any failure while collecting them
    /// produces a single fixed error line instead.
    /// </summary>
    public static string GetAllMessagesFromExceptionAndInnerExceptionAsString(Exception e) {
      StringBuilder allMessages = new StringBuilder();

      try {
        ICollection<string> RawMessages = GetAllMessagesFromExceptionAndInnerExceptionRaw(e);

        if (RawMessages != null) {
          foreach (var message in RawMessages) {
            allMessages.AppendLine(message);
          }
        }

      } catch (Exception ex) {
        allMessages.AppendLine("Error - Could not retreive exception metadata.");
      }

      return allMessages.ToString();
    }

    public static ICollection<string> GetAllMessagesFromExceptionAndInnerExceptionRaw(Exception e) {
      ICollection<string> messages = new System.Collections.Generic.List<string>();

      if (e != null) {
        messages.Add("Main Exception:");
        if (e.Message != null) {
          messages.Add(e.Message);
        }
        if (e.StackTrace != null) {
          messages.Add(e.StackTrace);
        }
        if (e.InnerException != null) {
          messages.Add("InnerException Exception:");
          if (e.InnerException.Message != null) {
            messages.Add(e.InnerException.Message);
          }
          if (e.InnerException.StackTrace != null) {
            messages.Add(e.InnerException.StackTrace);
          }
        }
      }

      return messages;
    }

    /// <summary>
    /// Creates and returns the full path of the first unused backup folder under the database
    /// folder, for example "...db_backup_version_3" when versions 1 and 2 exist.
    /// </summary>
    public static string GenerateFolderNameForBackupDb() {
      string basepath = Settings.GetBaseMampPath() + Constants.MampDbFolder;
      string prefix = "db_";
      string name = "backup_";
      string suffix = "version_";

      string generatedNewName = CheckAndMakeNewName(basepath, prefix, name, suffix);

      System.IO.Directory.CreateDirectory(generatedNewName);

      return generatedNewName;
    }

    /// <summary>
    /// Counts up from 1 until a name is free. The parts are concatenated with no separator, so path
    /// must end with one.
    /// </summary>
    private static string CheckAndMakeNewName(string path, string prefix, string name, string suffix) {
      int version = 1;
      while (true) {
        string directoryName = path + prefix + name + suffix + version.ToString();

        if (!DoesDirectoryExists(directoryName)) {
          return directoryName;
        }

        version++;
      }
    }

    public static bool DoesDirectoryExists(string path) {
      if (System.IO.Directory.Exists(path)) {
        return true;
      }
      return false;
    }

  }
}

/*
 * Static Windows process queries and termination for the web and database servers.
 * GetLatestProcessID reads a server's recorded PID from its pid file under the base path.
 * IsProcessActiveByName and IsProcessActiveByNameAndPort then confirm that this PID is among the
 * running processes of that name, optionally using the WMI-based GetParentProcessById to look at
 * each process's parent. The kill methods either match a PID within processes of one name or walk
 * the WMI parent tree depth-first. The class keeps no state between calls.
 */
using MAMP.Utility;
using System;
using System.Collections.Generic;

namespace stopProcessesMAMP
{
    public class ProccessHelper
    {
        public ProccessHelper()
        {
        }

        /// <summary>
        /// Returns the PID read from the server's pid file. It returns -1 when the name matches no
        /// branch, the file is missing, or its content does not convert to an int. For Apache both
        /// branches read the same apacheprocesspidpath, so child=true and child=false give the same
        /// PID.
        /// </summary>
        public static long GetLatestProcessID(string name, bool child = false, string mysqldatadir = null)
        {
            if (name == Constants.PROC_APACHE && child != false)
            {
                string fpath = Settings.GetBaseMampPath()+Constants.apacheprocesspidpath;
                if (FileManager.FileExists(fpath))
                {
                    int pid = 0;
                    if (FileManager.ReadFileAndConvertToInt(fpath, out pid))
                    {
                        // process id of apache
                        return pid;
                    }
                }
            }
            else if (name == Constants.PROC_APACHE)
            {
                string fpath = Settings.GetBaseMampPath() + Constants.apacheprocesspidpath;
                if (FileManager.FileExists(fpath))
                {
                    int pid = 0;
                    if (FileManager.ReadFileAndConvertToInt(fpath, out pid))
                    {
                        // process id of apache
                        return pid;
                    }
                }
            }
            else if(name == Constants.PROC_NGINX)
            {
                string fpath = Settings.GetBaseMampPath() + Constants.NginxProcessPidPath;
                if (FileManager.FileExists(fpath))
                {
                    int pid = 0;
                    if (FileManager.ReadFileAndConvertToInt(fpath, out pid))
                    {
                        // process id of nginx
                        return pid;
                    }
                }
            }
            else if (name == Constants.PROC_MYSQL)
            {
                // For MySQL the pid file is searched for inside a directory. That directory is the
                // default mysqlprocesspidpath, or mysqldatadir with forward slashes turned into
                // backslashes. Only a file named after the machine plus ".pid" counts, compared
                // case-insensitively: on machine "DEVBOX", "devbox.pid" matches.
                string fpath = Settings.GetBaseMampPath() + Constants.mysqlprocesspidpath;
                if (mysqldatadir !=null)
                {
                    fpath = FileManager.ChangeSlashToBackSlash(mysqldatadir);
                }
                List<string> flist = FileManager.GetAllFileNamesFromDirectoryWithFileMask(fpath, "*.pid");
                foreach (string fn in flist)
                {
                    if (fn.ToLower() == System.Environment.MachineName.ToLower()+".pid")
                    {
                        // Plain concatenation with no separator, so the directory string must
                        // already end with a backslash for this path to point inside it.
                        string fpathspecific = fpath + fn;
                        if (FileManager.FileExists(fpathspecific))
                        {
                            int pid = 0;
                            if (FileManager.ReadFileAndConvertToInt(fpathspecific, out pid))
                            {
                                // process id of mysql
                                return pid;
                            }
                        }
                    }
                }
            }
            else if (name == Constants.PROC_PHP_CGI)
            {
                IsProcessActiveByNameInMemory(name);
            }
            return -1; // not found
        }
        /// <summary>
        /// Returns true only when ParentId is itself one of the processes named name and at least
        /// one other such process has a parent named like Apache. Example: parent 100 running with
        /// child 200 whose parent is named like Apache gives true; only 100 running gives false. If
        /// any parent lookup throws, for example because a process exited mid-scan, the result is
        /// false.
        /// </summary>
        public static bool IsChildProcessActiveInMemory(string name, int ParentId)
        {
            System.Diagnostics.Process[] proc = System.Diagnostics.Process.GetProcessesByName(name);
            bool success = false;
            try
            {
                if (proc != null && proc.Length >= 1)
                {
                    bool parentfound = false;
                    bool oneparentnameapache = false;
                    foreach (System.Diagnostics.Process prc in proc)
                    {

                        // One WMI query per listed process, so the cost grows with the number of
                        // matching processes.
                        System.Diagnostics.Process prcparent = ProccessHelper.GetParentProcessById(prc.Id);
                        if (prcparent != null)
                        {
                            if (prc.Id == ParentId)
                            {
                                parentfound = true;
                            }
                            else if (prcparent.ProcessName == Constants.PROC_APACHE)
                            {
                                oneparentnameapache = true;
                            }
                        }
                        else
                        {
                            if (prc.Id == ParentId)
                            {
                                parentfound = true;
                            }
                        }

                    }
                    if (oneparentnameapache)
                    {
                        if (parentfound)
                        {
                            success = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            return success;
        }

        /// <summary>
        /// Returns the id of a process named name whose parent is named like Apache, or -1 when
        /// none is found. When several qualify, the last one enumerated wins. If a parent lookup
        /// throws midway, the id found before the failure is returned.
        /// </summary>
        public static int GetChildProcessFromActiveMemory(string name, int ParentId)
        {
            System.Diagnostics.Process[] proc = System.Diagnostics.Process.GetProcessesByName(name);
            int childProcessId = -1;
            bool oneparentnameapache = false;
            try
            {
                if (proc != null && proc.Length >= 1)
                {

                    foreach (System.Diagnostics.Process prc in proc)
                    {

                        System.Diagnostics.Process prcparent = ProccessHelper.GetParentProcessById(prc.Id);
                        if (prcparent != null)
                        {

                            if (prcparent.ProcessName == Constants.PROC_APACHE)
                            {
                                oneparentnameapache = true;
                                childProcessId = prc.Id;

                            }
                        }


                    }
                }
                if (oneparentnameapache)
                {

                    return childProcessId;

                }
            }
            catch (Exception ex)
            {
                return childProcessId;
            }

            return childProcessId;
        }

        /// <summary>
        /// True when at least one process with exactly this name is running; GetProcessesByName
        /// expects the name without its ".exe" extension.
        /// </summary>
        public static bool IsProcessActiveByNameInMemory(string name)
        {
            System.Diagnostics.Process[] proc = System.Diagnostics.Process.GetProcessesByName(name);
            if (proc != null && proc.Length >= 1)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// With checkLatestProcID true, first requires a recorded PID of at least 1, then looks for
        /// that PID among the running processes of this name. For MySQL only an exact match of the
        /// recorded PID counts. For Apache and nginx, the second lookup reads the same pid file, so
        /// procid equals parentprocid and the result reduces to "the recorded PID is running". With
        /// checkLatestProcID false, procid stays 0 and a match can only come from parentprocid.
        /// </summary>
        public static bool IsProcessActiveByName(string name, bool checkParent = false, bool checkLatestProcID = true, string mysqldatadir = null)
        {
            try
            {
                long procid = 0;
                if (checkLatestProcID)
                {
                    procid = GetLatestProcessID(name, false, mysqldatadir);
                    if (procid < 1)
                    {
                        return false;
                    }
                }
                System.Diagnostics.Process[] proc = System.Diagnostics.Process.GetProcessesByName(name);
                bool success = false;
                if (proc != null && proc.Length >= 1)
                {
                    if (name == Constants.PROC_MYSQL)
                    {
                        foreach (System.Diagnostics.Process prc in proc)
                        {
                            if (prc.Id == procid)
                            {
                                success = true;
                            }

                        }

                    }
                    else
                    {
                        // For Apache is useful if Parent is also checked - only parent process id is saved for parent checks
                        bool oneproced = false;
                        bool oneparent = false;
                        foreach (System.Diagnostics.Process prc in proc)
                        {
                            System.Diagnostics.Process prcparent = null;
                            // When checkParent is false prcparent stays null and the else branch
                            // below compares against both ids. When it is true and the parent is
                            // named neither like Apache nor like nginx, only procid is compared.
                            if (checkParent)
                            {
                                prcparent = ProccessHelper.GetParentProcessById(prc.Id);
                            }
                            // Read again for every listed process. For Apache and nginx it comes
                            // from the same pid file as procid; for other names it is -1.
                            long parentprocid = GetLatestProcessID(name, true);
                            if (prcparent != null)
                            {
                                if (prcparent.ProcessName == Constants.PROC_APACHE || prcparent.ProcessName == Constants.PROC_NGINX)
                                {
                                    if (prc.Id == parentprocid)
                                    {
                                        oneparent = true;

                                    }
                                    else
                                    {
                                        if (prc.Id == procid)
                                        {
                                            oneproced = true;
                                        }
                                    }
                                }
                                else
                                {
                                    if (prc.Id == procid)
                                    {
                                        oneproced = true;
                                    }
                                }
                            }
                            else
                            {
                                if (prc.Id == parentprocid)
                                {
                                    oneparent = true;

                                }

                                else
                                {
                                    if (prc.Id == procid)
                                    {
                                        oneproced = true;
                                    }

                                }
                            }

                        }
                        if (oneparent || oneproced)
                        {
                            success = true;
                        }
                    }
                }

                return success;
            }

            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return false;
        }

        //https://stackoverflow.com/questions/63760/specific-c-sharp-process-grabbing-its-parent-process-name :
        public static System.Diagnostics.Process GetParentProcessById(int pid)
        {
            string query = string.Format("SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {0}", pid);
            var search = new System.Management.ManagementObjectSearcher("root\\CIMV2", query);
            var results = search.Get().GetEnumerator();

            if (!results.MoveNext()) // Move to the first item
                throw new Exception("Problem with getting process parent.");

            var queryObj = results.Current;
            // The WMI property is an unsigned 32-bit value boxed as uint, so it must be unboxed as
            // uint before the int cast.
            var parentId = (uint)queryObj["ParentProcessId"];
            try
            {
                return System.Diagnostics.Process.GetProcessById((int)parentId);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("GetParentProcessById: " + ex.Message);
            }
            return null;
        }

        public static bool IsProcessActiveByNameAndPort(string name, int port, string mysqldatadir)
        {
            try
            {
                long procid = GetLatestProcessID(name, false, mysqldatadir);
                if (procid < 1)
                {
                    return false;
                }
                System.Diagnostics.Process[] proc = System.Diagnostics.Process.GetProcessesByName(name);
                bool success = false;
                if (proc != null && proc.Length >= 1)
                {
                    foreach (System.Diagnostics.Process prc in proc)
                    {
                        if (prc.Id == procid)
                        {
                            // PORT TEST AS SEPARATED
                            if (NetworkHelper.CheckIfLocalPortIsOpen(port))
                            {
                                success = true;
                            }
                        }
                    }
                }

                return success;
            }

            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return false;
        }

        static int GetProccessID(string proccess)
        {
            return 0;
        }

        /// <summary>
        /// Collects the ids of all processes with this name; the list is empty when none run.
        /// </summary>
        public static ICollection<int> GetProccessIDsByName(string name)
        {
            ICollection<int> pidlist = new List<int>();
            System.Diagnostics.Process[] proc = System.Diagnostics.Process.GetProcessesByName(name);
            if (proc != null && proc.Length >= 1)
            {
                foreach (System.Diagnostics.Process prc in proc)
                {

                    pidlist.Add(prc.Id);
                }
            }
            return pidlist;
        }

        /// <summary>
        /// GetProcessById throws ArgumentException for a PID that is not running, and the catch
        /// turns that into false.
        /// </summary>
        public static bool IsProcessActive(long pid)
        {
            try
            {
                System.Diagnostics.Process prc = System.Diagnostics.Process.GetProcessById((int)pid);
                if (prc != null)
                {
                    return true;
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Kills only a process matching both name and PID. Returns true even when nothing matched,
        /// and false only when enumeration or Kill throws, such as when access is denied or the
        /// process has just exited.
        /// </summary>
        public static bool KillProcess(string name, long pid)
        {
            try
            {
                System.Diagnostics.Process[] proc = System.Diagnostics.Process.GetProcessesByName(name);

                if (proc != null && proc.Length >= 1)
                {

                    foreach (System.Diagnostics.Process prc in proc)
                    {

                        if (prc.Id == pid)
                        {
                            prc.Kill();
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Depth-first teardown: each direct child found through WMI is recursed into before pid
        /// itself is killed, so the deepest descendants die first. Errors from the WMI query are
        /// not caught here; only GetProcessById and Kill are guarded.
        /// </summary>
        public static void KillProcessAndChildren(int pid)
        {
            using (System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher("Select * From Win32_Process Where ParentProcessID=" + pid))
            using (System.Management.ManagementObjectCollection moc = searcher.Get())
            {
                foreach (System.Management.ManagementObject mo in moc)
                {
                    KillProcessAndChildren(Convert.ToInt32(mo["ProcessID"]));
                }
            }
            try
            {
                System.Diagnostics.Process proc = System.Diagnostics.Process.GetProcessById(pid);
                proc.Kill();
            }
            catch (ArgumentException ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                // Process already exited.
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }
        }
    }
}

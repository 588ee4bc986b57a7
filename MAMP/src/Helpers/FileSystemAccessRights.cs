using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using MAMP.Utility;

namespace MAMP.Helpers
{
    /// <summary>
    /// Checks and sets the current user's rights on the install folder.
    /// </summary>
    public class FileSystemAccessRights
    {
        private string rootPath;
        private string userName;

        public FileSystemAccessRights(string rootPath, string userName)
        {
            this.rootPath = rootPath;
            this.userName = userName;
        }

        /// <summary>
        /// True when the user already has full control of the install folder.
        /// </summary>
        public bool CheckFileSystemRights()
        {
            return FileManager.DirectoryHasPermission(rootPath, FileSystemRights.FullControl);
        }

        /// <summary>
        /// Gives the user full control, inherited by subfolders and files, of the install folder
        /// and, when setHTDocsAccessRights is true, of its htdocs folder. The result's name is the
        /// folder worked on last, so on failure the folder that could not be set.
        /// </summary>
        public FileSystemAccessRightsData CheckAndSetACL(Logger.LoggerToFile log, bool setHTDocsAccessRights)
        {
            FileSystemAccessRightsData data = new FileSystemAccessRightsData();

            List<string> folders = new List<string>();
            folders.Add(rootPath);
            if (setHTDocsAccessRights)
            {
                folders.Add(rootPath + "htdocs");
            }

            foreach (string folder in folders)
            {
                data.name = folder;
                try
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(folder);
                    DirectorySecurity security = dirInfo.GetAccessControl();
                    security.AddAccessRule(new FileSystemAccessRule(userName, FileSystemRights.FullControl,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.None, AccessControlType.Allow));
                    dirInfo.SetAccessControl(security);

                    log.Add2Log("I", "Access rights set for " + userName + " on folder: " + folder);
                }
                catch (Exception ex)
                {
                    log.Add2Log("E", "Setting access rights for " + userName + " on folder " + folder + " failed: " + ex.Message);
                    data.IsSuccess = false;
                    return data;
                }
            }

            data.IsSuccess = true;
            return data;
        }
    }

    public class FileSystemAccessRightsData
    {
        public bool IsSuccess { get; set; }
        public string name { get; set; }
    }
}

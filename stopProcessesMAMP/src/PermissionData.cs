/*
 * Plain record pairing a name and path with file-system rights and a success flag; it holds values
 * only.
 */
using System;
using System.Security.AccessControl;

namespace stopProcessesMAMP
{
    public class PermissionData
    {
        public bool success { get; set; }
        public String name { get; set; }
        public String path { get; set; }
        public FileSystemRights rights { get; set; }
    }
}

/*
 * Serializable record of a file-system access entry: success flag, name, path and the
 * FileSystemRights flags granted.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.Security.AccessControl;

namespace MAMP.Model
{
    [DataContract]
    public class PermissionData
    {
        [DataMember]
        public bool success { get; set; }
        [DataMember]
        public string name { get; set; }
        [DataMember]
        public string path { get; set; }
        [DataMember]
        public FileSystemRights rights { get; set; }
    }
}

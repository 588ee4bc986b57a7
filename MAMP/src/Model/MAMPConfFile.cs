/*
 * Shape of a parsed configuration: app name, version and a list of string-keyed component entries.
 */
using System.Collections.Generic;

namespace MAMP.Model
{
    public class MAMPConfFile
    {
        public string app { get; set; }
        public string version { get; set; }
        public List<Dictionary<string,string>> components { get; set; }

    }
}

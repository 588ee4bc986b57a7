// Stand-in for .NET's System.Management (WMI), whose Mono version throws NotImplementedException.
// Only the members ProccessHelper calls, answering its two Win32_Process queries from /proc:
//   SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = N   (the row of process N, if any)
//   Select * From Win32_Process Where ParentProcessID=N             (a row per child of N)
// Each row has "ProcessId" and "ParentProcessId" as uint (names are case-insensitive).
// Compiled in only where the OS is not Windows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObject
    {
        private readonly Dictionary<string, object> values =
            new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementObject(uint processId, uint parentProcessId)
        {
            values["ProcessId"] = processId;
            values["ParentProcessId"] = parentProcessId;
        }

        public object this[string propertyName]
        {
            get
            {
                object value;
                if (!values.TryGetValue(propertyName, out value))
                    throw new ManagementException("Not found: " + propertyName);
                return value;
            }
        }
    }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementObject>, IDisposable
    {
        private readonly List<ManagementObject> rows;

        internal ManagementObjectCollection(List<ManagementObject> rows) { this.rows = rows; }

        public int Count { get { return rows.Count; } }

        public IEnumerator<ManagementObject> GetEnumerator() { return rows.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return rows.GetEnumerator(); }

        public void Dispose() { } // nothing is held: the rows are read from /proc at once
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex Where = new Regex(
            @"\bFROM\s+Win32_Process\s+WHERE\s+(ProcessId|ParentProcessId)\s*=\s*(-?\d+)",
            RegexOptions.IgnoreCase);

        private readonly string query;

        public ManagementObjectSearcher(string query) { this.query = query; }

        public ManagementObjectSearcher(string scope, string query) { this.query = query; }

        public void Dispose() { }

        public ManagementObjectCollection Get()
        {
            var rows = new List<ManagementObject>();
            Match m = Where.Match(query ?? "");
            if (!m.Success)
                throw new ManagementException("Unsupported query: " + query);
            long n = long.Parse(m.Groups[2].Value);
            bool byParent = m.Groups[1].Value.Equals("ParentProcessId", StringComparison.OrdinalIgnoreCase);
            if (n < 0)
                return new ManagementObjectCollection(rows);
            if (!byParent)
            {
                uint parent;
                if (TryReadParent(n.ToString(), out parent))
                    rows.Add(new ManagementObject((uint)n, parent));
            }
            else
            {
                foreach (string dir in Directory.GetDirectories("/proc"))
                {
                    string name = Path.GetFileName(dir);
                    uint pid, parent;
                    if (uint.TryParse(name, out pid) && TryReadParent(name, out parent) && parent == n)
                        rows.Add(new ManagementObject(pid, parent));
                }
            }
            return new ManagementObjectCollection(rows);
        }

        // /proc/<pid>/stat is "pid (comm) state ppid ...", and comm may hold spaces and ')'.
        private static bool TryReadParent(string pid, out uint parent)
        {
            parent = 0;
            string stat;
            try { stat = File.ReadAllText("/proc/" + pid + "/stat"); }
            catch (Exception) { return false; } // no such process, or it just exited
            int end = stat.LastIndexOf(')');
            if (end < 0) return false;
            string[] fields = stat.Substring(end + 1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return fields.Length > 1 && uint.TryParse(fields[1], out parent);
        }
    }
}

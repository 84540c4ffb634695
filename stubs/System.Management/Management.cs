// Stand-in for System.Management's WMI query classes, used under Mono on non-Windows.
// Answers WQL queries from the plain-text store in the folder named by env var WMI_STORE, and
// Win32_Process from this machine's live process table (/proc).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>Runs a WQL query against the WMI_STORE folder.</summary>
    public class ManagementObjectSearcher
    {
        private static readonly Regex Wql = new Regex(
            @"^\s*SELECT\s+(?<props>\*|\w+(\s*,\s*\w+)*)\s+FROM\s+(?<cls>\w+)" +
            @"(\s+WHERE\s+(?<wprop>\w+)\s*=\s*('(?<wval>[^']*)'|(?<wval>[^\s']+)))?\s*$",
            RegexOptions.IgnoreCase);

        private readonly string queryString;

        /// <summary>Keeps the query; the scope is ignored.</summary>
        public ManagementObjectSearcher(string scope, string queryString)
        {
            this.queryString = queryString;
        }

        /// <summary>Returns the stored instances of the queried class that match the query.</summary>
        public ManagementObjectCollection Get()
        {
            Match m = Wql.Match(queryString ?? "");
            if (!m.Success)
            {
                throw new ManagementException("Invalid query");
            }
            string props = m.Groups["props"].Value;
            string[] selected = props == "*" ? null : props.Split(',').Select(p => p.Trim()).ToArray();
            var result = new List<ManagementObject>();
            foreach (Dictionary<string, object> instance in ReadStore(m.Groups["cls"].Value))
            {
                if (m.Groups["wprop"].Success)
                {
                    object value;
                    if (!instance.TryGetValue(m.Groups["wprop"].Value, out value)
                        || !string.Equals((string)value, m.Groups["wval"].Value, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                }
                var kept = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (KeyValuePair<string, object> p in instance)
                {
                    if (selected == null || selected.Contains(p.Key, StringComparer.OrdinalIgnoreCase))
                    {
                        kept[p.Key] = p.Value;
                    }
                }
                result.Add(new ManagementObject(kept));
            }
            return new ManagementObjectCollection(result);
        }

        private static List<Dictionary<string, object>> ReadStore(string className)
        {
            var instances = new List<Dictionary<string, object>>();
            if (string.Equals(className, "Win32_Process", StringComparison.OrdinalIgnoreCase))
            {
                return ReadProcesses();
            }
            string dir = Environment.GetEnvironmentVariable("WMI_STORE");
            if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
            {
                return instances;
            }
            string file = Directory.GetFiles(dir).FirstOrDefault(f =>
                string.Equals(Path.GetFileName(f), className + ".txt", StringComparison.OrdinalIgnoreCase));
            if (file == null)
            {
                return instances;
            }
            Dictionary<string, object> current = null;
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.Trim().Length == 0)
                {
                    current = null;
                    continue;
                }
                int eq = line.IndexOf('=');
                if (line.TrimStart().StartsWith("#") || eq < 0)
                {
                    continue;
                }
                if (current == null)
                {
                    current = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    instances.Add(current);
                }
                current[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return instances;
        }

        /// <summary>
        /// The running processes (zombies left out, as they have ended): ProcessId, ParentProcessId
        /// and Name, the program's file name as the kernel keeps it, from /proc/PID/stat.
        /// </summary>
        private static List<Dictionary<string, object>> ReadProcesses()
        {
            var instances = new List<Dictionary<string, object>>();
            foreach (string dir in Directory.GetDirectories("/proc").Where(d => Path.GetFileName(d).All(char.IsDigit)))
            {
                string stat;
                try
                {
                    stat = File.ReadAllText(Path.Combine(dir, "stat"));
                }
                catch (IOException)
                {
                    continue;
                }
                // "pid (name) state ppid ...": the name may hold spaces and parentheses.
                int open = stat.IndexOf('('), close = stat.LastIndexOf(')');
                string[] rest = stat.Substring(close + 2).Split(' ');
                if (rest[0] == "Z")
                {
                    continue;
                }
                var instance = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                instance["ProcessId"] = Path.GetFileName(dir);
                instance["ParentProcessId"] = rest[1];
                instance["Name"] = stat.Substring(open + 1, close - open - 1);
                instances.Add(instance);
            }
            return instances;
        }
    }

    /// <summary>The instances a query returned.</summary>
    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            this.items = items;
        }

        /// <summary>Number of instances.</summary>
        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>Enumerates the instances as ManagementObject.</summary>
        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    /// <summary>One WMI instance: its selected properties, as strings.</summary>
    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        /// <summary>The property's value, or null when the instance has no such property.</summary>
        public object this[string propertyName]
        {
            get
            {
                object value;
                return properties.TryGetValue(propertyName, out value) ? value : null;
            }
        }
    }

    /// <summary>Thrown for a query that cannot be parsed.</summary>
    public class ManagementException : Exception
    {
        /// <summary>Creates the exception with a message.</summary>
        public ManagementException(string message) : base(message)
        {
        }
    }
}

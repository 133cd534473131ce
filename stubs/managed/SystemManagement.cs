// Stand-in for System.Management (WMI), whose Mono build throws NotImplementedException. It answers
// the classes the program asks from this machine: Win32_LogicalDisk (free space from DriveInfo),
// Win32_LoggedOnUser / Win32_LogonSession / Win32_Account (the user running the program) and any
// other class (e.g. SecurityCenter's AntivirusProduct) with no instances.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementPath
    {
        public ManagementPath(string path) { Path = path; }
        public string Path { get; private set; }
        public static ManagementPath DefaultPath { get { return new ManagementPath(@"\\.\root\cimv2"); } }
        public override string ToString() { return Path; }
    }

    public class ManagementScope
    {
        public ManagementScope(ManagementPath path) { Path = path; }
        public ManagementPath Path { get; private set; }
    }

    // A class name or "SELECT * FROM <class> ...".
    public class SelectQuery
    {
        public SelectQuery(string queryOrClassName)
        {
            Match m = Regex.Match(queryOrClassName, @"^\s*select\s+.*?\s+from\s+(\w+)", RegexOptions.IgnoreCase);
            ClassName = m.Success ? m.Groups[1].Value : queryOrClassName.Trim();
        }
        public string ClassName { get; private set; }
    }

    public class ManagementBaseObject
    {
        internal Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A property that is not set throws KeyNotFoundException here from the dictionary, where
        /// System.Management throws a ManagementException with "Not found".
        /// </summary>
        public virtual object this[string propertyName] { get { return Properties[propertyName]; } }
    }

    public class ManagementObject : ManagementBaseObject
    {
        readonly string className;
        readonly Dictionary<string, string> keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        bool loaded;

        internal ManagementObject(Dictionary<string, object> properties) { Properties = properties; loaded = true; }

        // An object path: [\\server\namespace:]Class.Key='value'[,Key2="value"]
        public ManagementObject(string path)
        {
            Match m = Regex.Match(path, @"^(?:\\\\[^:]*:)?(\w+)\.(.*)$");
            if (!m.Success) throw new ArgumentException("Invalid object path: " + path);
            className = m.Groups[1].Value.ToLowerInvariant();
            foreach (Match k in Regex.Matches(m.Groups[2].Value, @"(\w+)\s*=\s*(?:""((?:\\.|[^""])*)""|'([^']*)'|([^,]*))"))
                keys[k.Groups[1].Value] = k.Groups[2].Success ? Regex.Unescape(k.Groups[2].Value) : k.Groups[3].Success ? k.Groups[3].Value : k.Groups[4].Value;
        }

        public override object this[string propertyName] { get { Get(); return base[propertyName]; } }

        public void Get()
        {
            if (loaded) return;
            switch (className)
            {
                case "win32_logicaldisk": LogicalDisk(keys["DeviceID"]); break;
                case "win32_logonsession":
                    // The session is the X display the user works on: 2 (interactive), or 3 (network) without one.
                    Properties["LogonId"] = keys["LogonId"];
                    Properties["LogonType"] = keys["LogonId"] != "" ? 2u : 3u;
                    break;
                case "win32_account":
                    Properties["Domain"] = keys["Domain"];
                    Properties["Name"] = keys["Name"];
                    Properties["Caption"] = keys["Domain"] + "\\" + keys["Name"];
                    break;
                // An unknown class throws InvalidOperationException in this stub;
                // System.Management reports an object it can't find with a ManagementException
                // ("Not found").
                default: throw new InvalidOperationException("Not found: " + className);
            }
            loaded = true;
        }

        // A drive letter ("C:") is the root; otherwise the mounted drive whose folder starts the id.
        void LogicalDisk(string id)
        {
            string p = Regex.IsMatch(id, "^[A-Za-z]:") ? "/" : id;
            DriveInfo drive = DriveInfo.GetDrives().Where(d => p.StartsWith(d.Name)).OrderByDescending(d => d.Name.Length).FirstOrDefault();
            if (drive == null) throw new InvalidOperationException("Not found: " + id);
            Properties["DeviceID"] = id;
            Properties["FreeSpace"] = (ulong)drive.AvailableFreeSpace;
            Properties["Size"] = (ulong)drive.TotalSize;
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        readonly List<ManagementObject> items;
        internal ManagementObjectCollection(List<ManagementObject> items) { this.items = items; }
        public int Count { get { return items.Count; } }
        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class ManagementObjectSearcher
    {
        readonly SelectQuery query;

        /// <summary>
        /// The scope is ignored: every class is answered from this machine whatever namespace is
        /// named, while System.Management queries the namespace given.
        /// </summary>
        public ManagementObjectSearcher(string scope, string queryString) { query = new SelectQuery(queryString); }
        public ManagementObjectSearcher(ManagementScope scope, SelectQuery query) { this.query = query; }

        public ManagementObjectCollection Get()
        {
            var list = new List<ManagementObject>();
            if (query.ClassName.Equals("Win32_LoggedOnUser", StringComparison.OrdinalIgnoreCase))
                list.Add(new ManagementObject(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                {
                    { "Antecedent", string.Format(@"\\{0}\root\cimv2:Win32_Account.Domain=""{1}"",Name=""{2}""", Environment.MachineName, Environment.UserDomainName, Environment.UserName) },
                    { "Dependent", string.Format(@"\\{0}\root\cimv2:Win32_LogonSession.LogonId=""{1}""", Environment.MachineName, Environment.GetEnvironmentVariable("DISPLAY") ?? "") },
                }));
            return new ManagementObjectCollection(list);
        }
    }
}

// Stand-in for WMI (System.Management), which Mono does not implement: only what ProcessConnection
// and COMPortInfo call. Built and referenced off Windows only. The objects of a class come from the
// table file <class>.txt in the working directory (Win32_PnPEntity.txt): one object a line, its
// properties as Name=Value separated by tabs. No file: no objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public enum ImpersonationLevel
    {
        Default,
        Impersonate,
    }

    public enum AuthenticationLevel
    {
        Default,
    }

    public class ConnectionOptions
    {
        public ImpersonationLevel Impersonation { get; set; }
        public AuthenticationLevel Authentication { get; set; }
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            Path = path;
        }

        public string Path { get; set; }
    }

    public class ManagementScope
    {
        public ManagementPath Path { get; set; }
        public ConnectionOptions Options { get; set; }

        /// <summary>
        /// The tables are files of this machine, so there is nothing to connect to.
        /// </summary>
        public void Connect()
        {
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; set; }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, string> _properties;

        internal ManagementObject(Dictionary<string, string> properties)
        {
            _properties = properties;
        }

        public object this[string propertyName]
        {
            get
            {
                string value;
                return _properties.TryGetValue(propertyName, out value) ? value : null;
            }
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ObjectQuery _query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            _query = query;
        }

        /// <summary>
        /// The objects of the class in "SELECT * FROM class", keeping those that match a
        /// "WHERE Prop = value" clause.
        /// </summary>
        public List<ManagementObject> Get()
        {
            Match query = Regex.Match(_query.QueryString,
                @"FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*'?([^']*?)'?\s*)?$", RegexOptions.IgnoreCase);
            string tableFile = query.Groups[1].Value + ".txt";
            List<ManagementObject> objects = new List<ManagementObject>();
            if (File.Exists(tableFile) == false)
                return objects;

            foreach (string line in File.ReadAllLines(tableFile))
            {
                Dictionary<string, string> properties = line.Split('\t').Where(p => p.Contains('='))
                    .ToDictionary(p => p.Substring(0, p.IndexOf('=')), p => p.Substring(p.IndexOf('=') + 1));
                string value;
                if (query.Groups[2].Success &&
                    (properties.TryGetValue(query.Groups[2].Value, out value) == false || value != query.Groups[3].Value))
                    continue;
                objects.Add(new ManagementObject(properties));
            }
            return objects;
        }

        public void Dispose()
        {
        }
    }
}

// Part of the stand-in for Windows' WMI used off Windows: reads the file of class instances whose
// path is in LANMELIO_WMI_FILE.
//
// "[Win32_PhysicalMemory]" starts one instance of that class, and the "Name = value" lines below
// it set its properties. Values are text; "{10, 9}" is an array (string[]) and an empty value is
// null. Lines starting with "#" and blank lines are skipped; names ignore case.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    internal static class WmiFile
    {
        public const string Variable = "LANMELIO_WMI_FILE";

        /// <summary>Every instance of the query's FROM class; none when the file has no such
        /// class.</summary>
        public static List<ManagementBaseObject> Instances(string query)
        {
            string path = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrEmpty(path))
                throw new ManagementException("WMI is not available: " + Variable + " is not set.");
            if (!File.Exists(path))
                throw new ManagementException("WMI is not available: there is no file " + path + ".");
            Match from = Regex.Match(query ?? "", @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase);
            if (!from.Success)
                throw new ManagementException("Invalid query: " + query);

            List<ManagementBaseObject> found = new List<ManagementBaseObject>();
            Dictionary<string, object> current = null;
            int number = 0;
            foreach (string raw in File.ReadAllLines(path))
            {
                number++;
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
                if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                {
                    // Properties of other classes are read past.
                    current = null;
                    if (string.Equals(line.Substring(1, line.Length - 2).Trim(), from.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                    {
                        current = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        found.Add(new ManagementBaseObject(current));
                    }
                    continue;
                }
                int equals = line.IndexOf('=');
                if (equals <= 0)
                    throw new FormatException(path + " line " + number + ": expected [Class] or Name = value.");
                if (current != null) current[line.Substring(0, equals).Trim()] = Value(line.Substring(equals + 1).Trim());
            }
            return found;
        }

        private static object Value(string text)
        {
            if (text.Length == 0) return null;
            if (!text.StartsWith("{", StringComparison.Ordinal) || !text.EndsWith("}", StringComparison.Ordinal)) return text;
            string inner = text.Substring(1, text.Length - 2).Trim();
            if (inner.Length == 0) return new string[0];
            string[] items = inner.Split(',');
            for (int i = 0; i < items.Length; i++) items[i] = items[i].Trim();
            return items;
        }
    }
}

// A stand-in for Windows' WMI (System.Management), used when the program is built off Windows.
// It has only the members the Collector calls, and answers their queries from the file of class
// instances named by LANMELIO_WMI_FILE (see WmiFile.cs).
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>Runs one WQL query against the WMI file.</summary>
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        /// <summary>The scope is ignored: each class name belongs to one namespace only.</summary>
        public ManagementObjectSearcher(string scope, string queryString)
        {
            query = queryString;
        }

        /// <summary>
        /// Every instance of the class after FROM. Without a WMI file this throws, as WMI does when
        /// its service isn't running.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(WmiFile.Instances(query));
        }

        public void Dispose()
        {
        }
    }

    /// <summary>The instances one query found.</summary>
    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementBaseObject> items;

        internal ManagementObjectCollection(List<ManagementBaseObject> items)
        {
            this.items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>One class instance.</summary>
    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        /// <summary>A string, a string[] or null, which is also what a property the file leaves
        /// out gives.</summary>
        public object this[string propertyName]
        {
            get
            {
                object value;
                return properties.TryGetValue(propertyName, out value) ? value : null;
            }
        }
    }

    /// <summary>WMI couldn't answer.</summary>
    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }
}

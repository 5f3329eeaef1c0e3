// Stand-in for WMI (System.Management), a Windows service that Mono's System.Management does not
// reach: it throws on every query. It holds only what the setup calls. A searcher's Get() reads
// the instances of the class named after "from" in its query from the stand-in machine's WMI
// folder, $WMI_REPOSITORY_PATH, one file a class in a folder a namespace, names in lower case:
// root/cimv2/win32_systemenclosure.xml holds
// <instances><instance><value name="ChassisTypes" type="uint16[]">10</value></instance></instances>.
// A value is a string unless its type is "uint16[]" (numbers split by commas). A class with no
// file has no instances.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace System.Management
{
    public class ObjectQuery
    {
        internal string strQuery;

        public ObjectQuery(string query)
        {
            strQuery = query;
        }
    }

    public class ManagementScope
    {
        internal string strNamespace;

        /// <summary>
        /// A path such as \\localhost\root\cimv2 names the namespace after the server
        /// </summary>
        public ManagementScope(string path)
        {
            strNamespace = path.StartsWith("\\\\") ? path.Substring(path.IndexOf('\\', 2) + 1) : path;
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private ManagementScope oScope;
        private ObjectQuery oQuery;

        public ManagementObjectSearcher(ObjectQuery query) : this(new ManagementScope("root\\cimv2"), query)
        {
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            oScope = scope;
            oQuery = query;
        }

        /// <summary>
        /// Reads the instances of the queried class from the machine's WMI folder
        /// </summary>
        public ManagementObjectCollection Get()
        {
            string strClass = Regex.Match(oQuery.strQuery, @"\bfrom\s+(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            string strFile = Path.Combine(Environment.GetEnvironmentVariable("WMI_REPOSITORY_PATH"),
                (oScope.strNamespace.Replace('\\', '/') + "/" + strClass + ".xml").ToLower());
            List<ManagementObject> lstObjects = new List<ManagementObject>();
            if (File.Exists(strFile))
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(strFile);
                foreach (XmlNode xInstance in xDoc.SelectNodes("instances/instance"))
                {
                    lstObjects.Add(new ManagementObject(xInstance));
                }
            }
            return new ManagementObjectCollection(lstObjects);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private List<ManagementObject> lstObjects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            lstObjects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return lstObjects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        private PropertyDataCollection oProperties = new PropertyDataCollection();

        internal ManagementObject(XmlNode xInstance)
        {
            foreach (XmlElement xValue in xInstance.SelectNodes("value"))
            {
                object oValue = xValue.InnerText;
                if (xValue.GetAttribute("type") == "uint16[]")
                {
                    oValue = Array.ConvertAll(xValue.InnerText.Split(','), s => UInt16.Parse(s));
                }
                oProperties.dicProperties[xValue.GetAttribute("name")] = new PropertyData(oValue);
            }
        }

        public PropertyDataCollection Properties
        {
            get { return oProperties; }
        }

        public object this[string propertyName]
        {
            get { return oProperties[propertyName].Value; }
        }
    }

    public class PropertyDataCollection
    {
        internal Dictionary<string, PropertyData> dicProperties = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        public PropertyData this[string propertyName]
        {
            get { return dicProperties[propertyName]; }
        }
    }

    public class PropertyData
    {
        private object oValue;

        internal PropertyData(object value)
        {
            oValue = value;
        }

        public object Value
        {
            get { return oValue; }
        }
    }
}

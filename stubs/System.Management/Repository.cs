// Stand-in for the WMI service: the repository of namespaces, classes and instances, kept in the
// file wmi.xml of the stand-ins' data folder (DALROTO_STUB_DATA, default stubs/data).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using DalroTo.StandIns;

namespace System.Management
{
    internal static class Repository
    {
        /// <summary>Runs an action on the loaded repository; saves it when the action asks to.</summary>
        public static T Use<T>(Func<XDocument, T> action, bool save)
        {
            return StubDataFile.Use("wmi.xml", action, save);
        }

        public static XElement FindNamespace(XDocument document, string wmiNamespace)
        {
            XElement element = document.Root.Elements("namespace").FirstOrDefault(n => Same((string)n.Attribute("name"), wmiNamespace));
            if (element == null)
            {
                throw new ManagementException("Invalid namespace " + wmiNamespace);
            }
            return element;
        }

        public static XElement FindClass(XDocument document, string wmiNamespace, string className)
        {
            XElement element = FindNamespace(document, wmiNamespace).Elements("class").FirstOrDefault(c => Same((string)c.Attribute("name"), className));
            if (element == null)
            {
                throw new ManagementException("Invalid class " + className);
            }
            return element;
        }

        public static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        public static Dictionary<string, object> ReadInstance(XElement instance)
        {
            Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (XElement property in instance.Elements("property"))
            {
                properties[(string)property.Attribute("name")] = ReadValue(property);
            }
            return properties;
        }

        public static void WriteInstance(XElement instance, IDictionary<string, object> properties)
        {
            instance.RemoveNodes();
            foreach (KeyValuePair<string, object> property in properties)
            {
                instance.Add(WriteValue(property.Key, property.Value));
            }
        }

        private static object ReadValue(XElement property)
        {
            string text = property.Value;
            switch ((string)property.Attribute("type") ?? "string")
            {
                case "uint16": return ushort.Parse(text, CultureInfo.InvariantCulture);
                case "uint32": return uint.Parse(text, CultureInfo.InvariantCulture);
                case "sint32": return int.Parse(text, CultureInfo.InvariantCulture);
                case "uint64": return ulong.Parse(text, CultureInfo.InvariantCulture);
                case "boolean": return bool.Parse(text);
                case "string[]": return property.Elements("item").Select(i => i.Value).ToArray();
                default: return text;
            }
        }

        private static XElement WriteValue(string name, object value)
        {
            XElement element = new XElement("property", new XAttribute("name", name));
            if (value is string[])
            {
                element.Add(new XAttribute("type", "string[]"), ((string[])value).Select(i => new XElement("item", i)));
                return element;
            }
            string type = value is ushort ? "uint16" : value is uint ? "uint32" : value is int ? "sint32"
                : value is ulong ? "uint64" : value is bool ? "boolean" : null;
            if (type != null)
            {
                element.Add(new XAttribute("type", type));
            }
            element.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            return element;
        }
    }
}

// Stand-in for the WMI service: WQL "SELECT * FROM Class [WHERE a = 'x' AND b = "y" ...]".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    internal static class Wql
    {
        /// <summary>
        /// Only SELECT * with equality conditions joined by AND is accepted in this stub; WQL also
        /// allows property lists, OR, NOT, LIKE and comparisons such as &lt;&gt;, which throw
        /// ManagementException here.
        /// </summary>
        private static readonly Regex m_Select = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s*(?:WHERE\s+(.*))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex m_Condition = new Regex(@"\G\s*(\w+)\s*=\s*('(?:[^'\\]|\\.)*'|""(?:[^""\\]|\\.)*""|[^\s'""]+)\s*(AND\b|$)", RegexOptions.IgnoreCase);

        public static ManagementObjectCollection Run(string wmiNamespace, string query)
        {
            Match select = m_Select.Match(query ?? string.Empty);
            if (!select.Success)
            {
                throw new ManagementException("Invalid query " + query);
            }
            List<KeyValuePair<string, string>> conditions = new List<KeyValuePair<string, string>>();
            string where = select.Groups[2].Value.Trim();
            int position = 0;
            while (position < where.Length)
            {
                Match condition = m_Condition.Match(where, position);
                if (!condition.Success)
                {
                    throw new ManagementException("Invalid query " + query);
                }
                conditions.Add(new KeyValuePair<string, string>(condition.Groups[1].Value, Unquote(condition.Groups[2].Value)));
                position = condition.Index + condition.Length;
            }
            return Select(wmiNamespace, select.Groups[1].Value, conditions);
        }

        /// <summary>The instances of the class whose properties equal every condition (case-insensitive).</summary>
        public static ManagementObjectCollection Select(string wmiNamespace, string className, List<KeyValuePair<string, string>> conditions)
        {
            return Repository.Use(d =>
            {
                List<ManagementObject> result = new List<ManagementObject>();
                List<XElement> instances = Repository.FindClass(d, wmiNamespace, className).Elements("instance").ToList();
                for (int i = 0; i < instances.Count; i++)
                {
                    Dictionary<string, object> properties = Repository.ReadInstance(instances[i]);
                    if (conditions.All(c => properties.ContainsKey(c.Key) && Repository.Same(Convert.ToString(properties[c.Key]), c.Value)))
                    {
                        result.Add(new ManagementObject(wmiNamespace, className, i, properties));
                    }
                }
                return new ManagementObjectCollection(result);
            }, false);
        }

        /// <summary>Removes the quotes of a ' or " quoted value and its backslash escapes.</summary>
        public static string Unquote(string value)
        {
            if (value.Length < 2 || (value[0] != '\'' && value[0] != '"'))
            {
                return value;
            }
            StringBuilder result = new StringBuilder();
            for (int i = 1; i < value.Length - 1; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length - 1)
                {
                    i++;
                }
                result.Append(value[i]);
            }
            return result.ToString();
        }
    }
}

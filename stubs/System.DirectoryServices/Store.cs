// Stand-in for the directory: the store file directory.xml of the stand-ins' data folder
// (DALROTO_STUB_DATA, default stubs/data) with its entries, bind accounts and domain.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using DalroTo.StandIns;

namespace System.DirectoryServices
{
    internal static class Store
    {
        public const int E_ALREADY_EXISTS = unchecked((int)0x80071392);
        public const int E_NO_SUCH_OBJECT = unchecked((int)0x80072030);
        public const int E_LOGON_FAILURE = unchecked((int)0x8007052E);

        public static T Use<T>(Func<XDocument, T> action, bool save)
        {
            return StubDataFile.Use("directory.xml", action, save);
        }

        public static bool SameDn(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The DN of "LDAP://host:port/DN", "LDAP://DN" or a plain DN.</summary>
        public static string DnOfPath(string path)
        {
            string rest = path ?? string.Empty;
            if (rest.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase))
            {
                rest = rest.Substring(7);
                int slash = rest.IndexOf('/');
                int equals = rest.IndexOf('=');
                if (slash >= 0 && (equals < 0 || slash < equals))
                {
                    rest = rest.Substring(slash + 1);
                }
            }
            return rest;
        }

        /// <summary>The "LDAP://host:port/" part of a path, to build the paths of other entries.</summary>
        public static string PrefixOfPath(string path)
        {
            string dn = DnOfPath(path);
            return path.Substring(0, path.Length - dn.Length);
        }

        /// <summary>The DN without its first RDN; commas escaped as \, or \2C do not split.</summary>
        public static string ParentDn(string dn)
        {
            for (int i = 0; i < dn.Length; i++)
            {
                if (dn[i] == '\\') i++;
                else if (dn[i] == ',') return dn.Substring(i + 1).TrimStart();
            }
            return string.Empty;
        }

        public static XElement FindEntry(XDocument document, string dn)
        {
            return document.Root.Elements("entry").FirstOrDefault(e => SameDn((string)e.Attribute("dn"), dn));
        }

        public static IEnumerable<XElement> Below(XDocument document, string dn, bool subtree)
        {
            return document.Root.Elements("entry").Where(e =>
            {
                string entryDn = (string)e.Attribute("dn");
                if (SameDn(entryDn, dn)) return subtree;
                return subtree ? entryDn.EndsWith("," + dn, StringComparison.OrdinalIgnoreCase) : SameDn(ParentDn(entryDn), dn);
            });
        }

        /// <summary>Fails as a wrong password does when the account is not stored with that password.</summary>
        public static void Bind(XDocument document, string user, string password)
        {
            // With no user name nothing is checked and the bind succeeds, whereas the real
            // directory binds with the process's own Windows credentials.
            if (string.IsNullOrEmpty(user))
            {
                return;
            }
            bool valid = document.Root.Elements("account").Any(a => string.Equals((string)a.Attribute("user"), user, StringComparison.OrdinalIgnoreCase)
                && (string)a.Attribute("password") == (password ?? string.Empty));
            if (!valid)
            {
                throw new COMException("The user name or password is incorrect.", E_LOGON_FAILURE);
            }
        }

        public static Guid GuidOf(XElement entry)
        {
            string guid = (string)entry.Attribute("guid");
            if (guid != null)
            {
                return new Guid(guid);
            }
            // An entry without a guid attribute gets a GUID hashed from its upper-cased DN, unlike
            // the objectGUID that the directory server assigns to each object.
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(((string)entry.Attribute("dn")).ToUpperInvariant())));
            }
        }

        public static Dictionary<string, List<object>> ReadProperties(XElement entry)
        {
            Dictionary<string, List<object>> properties = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);
            // objectClass holds only the stored class, or top, whereas Active Directory lists the
            // whole class chain.
            properties["objectClass"] = new List<object> { (string)entry.Attribute("class") ?? "top" };
            foreach (XElement property in entry.Elements("property"))
            {
                string name = (string)property.Attribute("name");
                if (!properties.ContainsKey(name))
                {
                    properties[name] = new List<object>();
                }
                // Every value comes back as a string, unlike System.DirectoryServices, which gives
                // typed values such as int or byte[].
                properties[name].Add(property.Value);
            }
            return properties;
        }

        public static void WriteProperties(XElement entry, Dictionary<string, List<object>> properties)
        {
            entry.Elements("property").Remove();
            foreach (KeyValuePair<string, List<object>> property in properties)
            {
                if (string.Equals(property.Key, "objectClass", StringComparison.OrdinalIgnoreCase)) continue;
                foreach (object value in property.Value)
                {
                    entry.Add(new XElement("property", new XAttribute("name", property.Key), Convert.ToString(value)));
                }
            }
        }
    }
}

// Stand-in for the directory: DirectoryEntry, its properties and children over the store file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace System.DirectoryServices
{
    public class DirectoryEntry : IDisposable
    {
        private PropertyCollection m_Properties;
        private readonly string m_SchemaClassName;
        private bool m_IsNew;

        public DirectoryEntry(string path)
        {
            Path = path;
        }

        public DirectoryEntry(string path, string username, string password)
        {
            Path = path;
            Username = username;
            Password = password;
        }

        internal DirectoryEntry(string path, string username, string password, string schemaClassName)
            : this(path, username, password)
        {
            m_SchemaClassName = schemaClassName;
            m_IsNew = true;
            m_Properties = new PropertyCollection(new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase));
        }

        public string Path { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        internal string Dn
        {
            get { return Store.DnOfPath(Path); }
        }

        /// <summary>Binds and looks the entry up; fails as the directory does.</summary>
        public Guid Guid
        {
            get { return Store.Use(d => Store.GuidOf(Lookup(d)), false); }
        }

        public PropertyCollection Properties
        {
            get
            {
                if (m_Properties == null)
                {
                    m_Properties = new PropertyCollection(Store.Use(d => Store.ReadProperties(Lookup(d)), false));
                }
                return m_Properties;
            }
        }

        public DirectoryEntries Children
        {
            get { return new DirectoryEntries(this); }
        }

        internal XElement Lookup(XDocument document)
        {
            Store.Bind(document, Username, Password);
            XElement entry = Store.FindEntry(document, Dn);
            if (entry == null)
            {
                throw new COMException("There is no such object on the server.", Store.E_NO_SUCH_OBJECT);
            }
            return entry;
        }

        /// <summary>Creates a new entry or writes the changed properties.</summary>
        public void CommitChanges()
        {
            Store.Use(d =>
            {
                Store.Bind(d, Username, Password);
                XElement entry = Store.FindEntry(d, Dn);
                if (m_IsNew)
                {
                    if (entry != null)
                    {
                        throw new COMException("The object already exists.", Store.E_ALREADY_EXISTS);
                    }
                    if (Store.FindEntry(d, Store.ParentDn(Dn)) == null)
                    {
                        throw new COMException("There is no such object on the server.", Store.E_NO_SUCH_OBJECT);
                    }
                    entry = new XElement("entry", new XAttribute("dn", Dn), new XAttribute("class", m_SchemaClassName), new XAttribute("guid", Guid.NewGuid()));
                    d.Root.Add(entry);
                    m_IsNew = false;
                }
                else if (entry == null)
                {
                    throw new COMException("There is no such object on the server.", Store.E_NO_SUCH_OBJECT);
                }
                if (m_Properties != null)
                {
                    Store.WriteProperties(entry, m_Properties.Values);
                }
                return true;
            }, true);
        }

        public static bool Exists(string path)
        {
            return Store.Use(d => Store.FindEntry(d, Store.DnOfPath(path)) != null, false);
        }

        /// <summary>
        /// Close and Dispose do nothing in this stub, unlike System.DirectoryServices, which
        /// releases the entry's underlying directory object.
        /// </summary>
        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }

    public class DirectoryEntries : IEnumerable
    {
        private readonly DirectoryEntry m_Parent;

        internal DirectoryEntries(DirectoryEntry parent)
        {
            m_Parent = parent;
        }

        /// <summary>A new child, created in the directory by its CommitChanges.</summary>
        public DirectoryEntry Add(string name, string schemaClassName)
        {
            return new DirectoryEntry(Store.PrefixOfPath(m_Parent.Path) + name + "," + m_Parent.Dn, m_Parent.Username, m_Parent.Password, schemaClassName);
        }

        /// <summary>Removes a child and everything below it at once.</summary>
        public void Remove(DirectoryEntry entry)
        {
            // The whole subtree goes in one step here, unlike System.DirectoryServices, where
            // Remove fails on an entry that still has children and DeleteTree is needed for that.
            Store.Use(d =>
            {
                m_Parent.Lookup(d);
                if (Store.FindEntry(d, entry.Dn) == null || !Store.SameDn(Store.ParentDn(entry.Dn), m_Parent.Dn))
                {
                    throw new COMException("There is no such object on the server.", Store.E_NO_SUCH_OBJECT);
                }
                foreach (XElement below in Store.Below(d, entry.Dn, true).ToList())
                {
                    below.Remove();
                }
                return true;
            }, true);
        }

        public IEnumerator GetEnumerator()
        {
            string prefix = Store.PrefixOfPath(m_Parent.Path);
            return Store.Use(d =>
            {
                m_Parent.Lookup(d);
                return Store.Below(d, m_Parent.Dn, false)
                    .Select(e => new DirectoryEntry(prefix + (string)e.Attribute("dn"), m_Parent.Username, m_Parent.Password))
                    .ToList();
            }, false).GetEnumerator();
        }
    }

    public class PropertyCollection
    {
        internal readonly Dictionary<string, List<object>> Values;

        internal PropertyCollection(Dictionary<string, List<object>> values)
        {
            Values = values;
        }

        public bool Contains(string propertyName)
        {
            List<object> values;
            return Values.TryGetValue(propertyName, out values) && values.Count > 0;
        }

        public PropertyValueCollection this[string propertyName]
        {
            get
            {
                if (!Values.ContainsKey(propertyName))
                {
                    Values[propertyName] = new List<object>();
                }
                return new PropertyValueCollection(Values[propertyName]);
            }
        }
    }

    public class PropertyValueCollection : IEnumerable
    {
        private readonly List<object> m_Values;

        internal PropertyValueCollection(List<object> values)
        {
            m_Values = values;
        }

        public object this[int index]
        {
            get { return m_Values[index]; }
        }

        /// <summary>The single value, an array for several, null for none; setting replaces all.</summary>
        public object Value
        {
            get { return m_Values.Count == 0 ? null : m_Values.Count == 1 ? m_Values[0] : m_Values.ToArray(); }
            set
            {
                // An array set as Value is kept here as one single value, unlike
                // System.DirectoryServices, which stores each element of the array as a separate
                // value.
                m_Values.Clear();
                if (value != null)
                {
                    m_Values.Add(value);
                }
            }
        }

        public int Add(object value)
        {
            m_Values.Add(value);
            return m_Values.Count - 1;
        }

        public IEnumerator GetEnumerator()
        {
            return m_Values.GetEnumerator();
        }
    }
}

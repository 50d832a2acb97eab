// Stand-in for the WMI service: the System.Management types the project calls, answering from the
// repository file (Repository.cs) and the method providers (Providers.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("System.ServiceProcess")]

namespace System.Management
{
    public class ManagementException : SystemException
    {
        public ManagementException(string message)
            : base(message)
        {
        }
    }

    public enum ImpersonationLevel { Default, Anonymous, Identify, Impersonate, Delegate }

    public class ManagementNamedValueCollection : Dictionary<string, object>
    {
    }

    public class ConnectionOptions
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public ImpersonationLevel Impersonation { get; set; }
        public bool EnablePrivileges { get; set; }
        public ManagementNamedValueCollection Context { get; set; }
    }

    public class ObjectGetOptions
    {
    }

    public class EnumerationOptions
    {
        public bool EnumerateDeep { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    /// <summary>A WMI path: \\server\namespace:Class.Key='value', each part optional.</summary>
    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            NamespacePath = string.Empty;
            ClassName = string.Empty;
            string rest = path ?? string.Empty;
            // A namespace is read only after a \\server prefix in this stub, so
            // root\cimv2:Win32_Service with no server becomes the class name; the
            // System.Management class also reads a namespace given without a server.
            if (rest.StartsWith(@"\\"))
            {
                int end = rest.IndexOf('\\', 2);
                Server = end < 0 ? rest.Substring(2) : rest.Substring(2, end - 2);
                rest = end < 0 ? string.Empty : rest.Substring(end + 1);
                int colon = rest.IndexOf(':');
                NamespacePath = colon < 0 ? rest : rest.Substring(0, colon);
                rest = colon < 0 ? string.Empty : rest.Substring(colon + 1);
            }
            int dot = rest.IndexOf('.');
            ClassName = dot < 0 ? rest : rest.Substring(0, dot);
            if (dot >= 0)
            {
                string key = rest.Substring(dot + 1);
                int equals = key.IndexOf('=');
                KeyName = key.Substring(0, equals);
                KeyValue = Wql.Unquote(key.Substring(equals + 1));
            }
        }

        internal string Server { get; private set; }
        internal string NamespacePath { get; private set; }
        public string ClassName { get; set; }
        internal string KeyName { get; private set; }
        internal string KeyValue { get; private set; }

        public string Path
        {
            // Path leaves out the key in this stub, so \\.\root\cimv2:Win32_Service.Name='x' reads
            // back as \\.\root\cimv2:Win32_Service; in System.Management, Path keeps the key.
            get { return string.Format(@"\\{0}\{1}{2}{3}", Server ?? ".", NamespacePath, string.IsNullOrEmpty(ClassName) ? string.Empty : ":", ClassName); }
        }

        public override string ToString()
        {
            return Path;
        }
    }

    public class ManagementScope
    {
        public ManagementScope()
            : this(new ManagementPath(@"\\.\root\cimv2"))
        {
        }

        public ManagementScope(string path)
            : this(new ManagementPath(path))
        {
        }

        /// <summary>
        /// The options are ignored in this stub, unlike System.Management, which uses them for the
        /// connection's user, password and impersonation.
        /// </summary>
        public ManagementScope(string path, ConnectionOptions options)
            : this(new ManagementPath(path))
        {
        }

        public ManagementScope(ManagementPath path)
        {
            Path = path;
        }

        public ManagementScope(ManagementPath path, ConnectionOptions options)
            : this(path)
        {
        }

        public ManagementPath Path { get; set; }

        internal string Namespace
        {
            get { return string.IsNullOrEmpty(Path.NamespacePath) ? @"root\cimv2" : Path.NamespacePath; }
        }

        /// <summary>Fails with ManagementException when the namespace does not exist.</summary>
        public void Connect()
        {
            Repository.Use(d => Repository.FindNamespace(d, Namespace), false);
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        internal string QueryString { get; private set; }
    }

    /// <summary>A set of named values: an instance's properties or a method's parameters.</summary>
    public class ManagementBaseObject : IDisposable
    {
        internal Dictionary<string, object> m_Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementBaseObject()
        {
        }

        internal ManagementBaseObject(Dictionary<string, object> properties)
        {
            m_Properties = properties;
        }

        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
            set { SetPropertyValue(propertyName, value); }
        }

        public virtual object GetPropertyValue(string propertyName)
        {
            object value;
            if (!Properties.TryGetValue(propertyName, out value))
            {
                throw new ManagementException("Not found: " + propertyName);
            }
            return value;
        }

        /// <summary>The property's value, or null when the object has no such property.</summary>
        internal object GetPropertyValueOrDefault(string propertyName)
        {
            object value;
            return Properties.TryGetValue(propertyName, out value) ? value : null;
        }

        /// <summary>
        /// An unknown name is simply added in this stub; in System.Management, setting a property
        /// the object's class does not have throws ManagementException.
        /// </summary>
        public virtual void SetPropertyValue(string propertyName, object propertyValue)
        {
            Properties[propertyName] = propertyValue;
        }

        internal virtual Dictionary<string, object> Properties
        {
            get { return m_Properties; }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>An instance of a class in the repository.</summary>
    public class ManagementObject : ManagementBaseObject
    {
        internal string m_Namespace;
        internal string m_ClassName;
        internal int m_Index = -1;
        private ManagementPath m_Path;
        private bool m_Loaded;

        internal ManagementObject(string wmiNamespace, string className, int index, Dictionary<string, object> properties)
            : base(properties)
        {
            m_Namespace = wmiNamespace;
            m_ClassName = className;
            m_Index = index;
            m_Loaded = true;
        }

        protected ManagementObject(ManagementScope scope, ManagementPath path)
        {
            m_Path = path;
            m_ClassName = path.ClassName;
            m_Namespace = scope != null ? scope.Namespace : string.IsNullOrEmpty(path.NamespacePath) ? @"root\cimv2" : path.NamespacePath;
        }

        public ManagementObject(string path)
            : this(new ManagementPath(path))
        {
        }

        public ManagementObject(ManagementPath path)
            : this(null, path)
        {
        }

        internal override Dictionary<string, object> Properties
        {
            get
            {
                if (!m_Loaded)
                {
                    Bind();
                }
                return m_Properties;
            }
        }

        /// <summary>Finds the instance the path's key names.</summary>
        private void Bind()
        {
            if (m_Path == null || m_Path.KeyName == null)
            {
                throw new ManagementException("The path names no instance.");
            }
            Repository.Use(d =>
            {
                List<XElement> instances = Repository.FindClass(d, m_Namespace, m_ClassName).Elements("instance").ToList();
                for (int i = 0; i < instances.Count; i++)
                {
                    Dictionary<string, object> properties = Repository.ReadInstance(instances[i]);
                    object key;
                    if (properties.TryGetValue(m_Path.KeyName, out key) && Repository.Same(Convert.ToString(key), m_Path.KeyValue))
                    {
                        m_Properties = properties;
                        m_Index = i;
                        m_Loaded = true;
                        return true;
                    }
                }
                throw new ManagementException("Not found: " + m_Path.Path + "." + m_Path.KeyName + "=" + m_Path.KeyValue);
            }, false);
        }

        /// <summary>Writes the instance's properties back to the repository.</summary>
        public void Put()
        {
            Dictionary<string, object> properties = Properties;
            Repository.Use(d =>
            {
                XElement instance = Repository.FindClass(d, m_Namespace, m_ClassName).Elements("instance").ElementAt(m_Index);
                Repository.WriteInstance(instance, properties);
                return true;
            }, true);
        }

        public virtual ManagementBaseObject GetMethodParameters(string methodName)
        {
            Providers.CheckMethod(m_ClassName, methodName);
            // Returns an empty set in this stub, unlike System.Management, which returns the
            // method's declared in-parameters.
            return new ManagementBaseObject();
        }

        public virtual ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, object options)
        {
            Providers.CheckMethod(m_ClassName, methodName);
            if (!m_Loaded)
            {
                Bind();
            }
            return Providers.InvokeInstance(this, methodName, inParameters ?? new ManagementBaseObject());
        }
    }

    /// <summary>A class of the repository: its instances and its static methods.</summary>
    public class ManagementClass : ManagementObject
    {
        public ManagementClass(ManagementPath path)
            : base(null, path)
        {
        }

        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
            : base(scope, path)
        {
        }

        public ManagementObjectCollection GetInstances()
        {
            return GetInstances(new EnumerationOptions());
        }

        public ManagementObjectCollection GetInstances(EnumerationOptions options)
        {
            // The options are ignored in this stub, so EnumerateDeep and Timeout have no effect,
            // unlike System.Management, which applies both.
            return Wql.Select(m_Namespace, m_ClassName, new List<KeyValuePair<string, string>>());
        }

        public override ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, object options)
        {
            Providers.CheckMethod(m_ClassName, methodName);
            return Providers.InvokeStatic(m_Namespace, m_ClassName, methodName, inParameters ?? new ManagementBaseObject());
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> m_Objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            m_Objects = objects;
        }

        public int Count
        {
            get { return m_Objects.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return m_Objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ManagementScope m_Scope;
        private readonly ObjectQuery m_Query;

        public ManagementObjectSearcher(ObjectQuery query)
            : this(new ManagementScope(), query)
        {
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            m_Scope = scope;
            m_Query = query;
        }

        public ManagementObjectCollection Get()
        {
            return Wql.Run(m_Scope.Namespace, m_Query.QueryString);
        }

        public void Dispose()
        {
        }
    }
}

using System;
using System.Management;

namespace DalroTo.Common
{
    /// <summary>
    /// Connects to WMI namespaces and runs WQL queries. Errors of WMI itself (a missing namespace
    /// or class, a refused connection) are thrown as ManagementException to the caller.
    /// </summary>
    public static class WmiHelper
    {
        private static BaseLogger logger = new BaseLogger("DalroTo.Common", "WmiHelper");

        /// <summary>
        /// Connects to the namespace on the server of the credentials (the local machine when it is
        /// empty); user and password are only passed with a server name.
        /// </summary>
        public static ManagementScope GetScope(WmiCredentials wmiCredentials, string wmiNamespace)
        {
            if (wmiCredentials == null)
            {
                throw new ArgumentNullException("wmiCredentials");
            }

            ConnectionOptions options = new ConnectionOptions();
            options.Impersonation = ImpersonationLevel.Impersonate;
            options.EnablePrivileges = true;

            string server = ".";
            if (!string.IsNullOrEmpty(wmiCredentials.ServerName))
            {
                server = wmiCredentials.ServerName;
                if (!string.IsNullOrEmpty(wmiCredentials.UserName))
                {
                    options.Username = wmiCredentials.UserName;
                    options.Password = wmiCredentials.Password;
                }
            }

            string path = string.Format(@"\\{0}\{1}", server, wmiNamespace);
            logger.Info("Connect to WMI namespace '{0}'.", path);
            ManagementScope scope = new ManagementScope(path, options);
            scope.Connect();
            return scope;
        }

        public static ManagementObjectCollection GetManagementObjectCollection(ManagementScope scope, string query)
        {
            logger.Info("WMI query: {0}", query);
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, new ObjectQuery(query)))
            {
                return searcher.Get();
            }
        }

        public static ManagementObjectCollection GetManagementObjectCollection(WmiCredentials wmiCredentials, string wmiNamespace, string query)
        {
            return GetManagementObjectCollection(GetScope(wmiCredentials, wmiNamespace), query);
        }

        public static ManagementObjectCollection GetManagementObjectCollection(string serverName, string userName, string password, string wmiNamespace, string query)
        {
            WmiCredentials wmiCredentials = new WmiCredentials();
            wmiCredentials.ServerName = serverName;
            wmiCredentials.UserName = userName;
            wmiCredentials.Password = password;
            return GetManagementObjectCollection(wmiCredentials, wmiNamespace, query);
        }

        /// <summary>
        /// True when the collection holds at least one object; false when it is null, empty or
        /// cannot be read.
        /// </summary>
        public static bool ValidateManagementCollection(ManagementObjectCollection collection)
        {
            if (collection == null)
            {
                return false;
            }
            try
            {
                return collection.Count > 0;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// The property's value, or defaultValue when it is missing, null or of another type.
        /// </summary>
        public static T GetProperty<T>(ManagementBaseObject managementObject, string propertyName, T defaultValue)
        {
            try
            {
                object value = managementObject[propertyName];
                if (value == null)
                {
                    return defaultValue;
                }
                if (value is T)
                {
                    return (T)value;
                }
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch (Exception ex)
            {
                logger.Error("Property '{0}' could not be read: {1}", propertyName, ex.Message);
                return defaultValue;
            }
        }

        /// <summary>
        /// Escapes a value for a quoted string of a WQL WHERE clause.
        /// </summary>
        public static string EscapeValueForWqlWhere(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
        }
    }
}

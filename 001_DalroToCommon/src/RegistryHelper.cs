using System;
using Microsoft.Win32;

namespace DalroTo.Common
{
    /// <summary>
    /// Opens, creates, reads and writes keys of the local registry.
    /// </summary>
    public static class RegistryHelper
    {
        private static BaseLogger logger = new BaseLogger("DalroTo.Common", "RegistryHelper");

        /// <summary>
        /// Opens the subkey, or returns null when it does not exist.
        /// </summary>
        public static RegistryKey OpenRegistryKey(RegistryKey rootKey, string subKey, RegistryKeyPermissionCheck permissionCheck)
        {
            RegistryKey regKey = rootKey.OpenSubKey(subKey, permissionCheck);
            if (regKey == null)
            {
                logger.Info("Registry key '{0}\\{1}' not found.", rootKey.Name, subKey);
            }
            return regKey;
        }

        /// <summary>
        /// Opens the subkey, creating it and its parents when missing.
        /// </summary>
        public static RegistryKey CreateRegKey(RegistryKey rootKey, string subKey, RegistryKeyPermissionCheck permissionCheck)
        {
            return rootKey.CreateSubKey(subKey, permissionCheck);
        }

        /// <summary>
        /// The value's data, or defaultValue when the key or value is missing or of another type.
        /// </summary>
        public static T GetValueData<T>(RegistryKey regKey, string valueName, T defaultValue)
        {
            if (regKey == null)
            {
                return defaultValue;
            }
            object value = regKey.GetValue(valueName);
            if (value is T)
            {
                return (T)value;
            }
            return defaultValue;
        }

        public static void SetValueData(RegistryKey regKey, string valueName, object value, RegistryValueKind valueKind)
        {
            regKey.SetValue(valueName, value, valueKind);
        }
    }
}

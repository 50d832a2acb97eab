// Stand-in for the WMI service: the methods the project invokes. StdRegProv hands on to the
// machine's registry (Microsoft.Win32.Registry); Win32_Service methods change the instance in the
// repository; TPLicenses.GetLics stands for the licence server and always answers 0 licences.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace System.Management
{
    internal static class Providers
    {
        private static readonly Dictionary<string, string[]> m_Methods = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "StdRegProv", new[] { "GetStringValue", "GetDWORDValue", "GetMultiStringValue", "GetBinaryValue", "SetStringValue",
                "SetDWORDValue", "SetMultiStringValue", "SetBinaryValue", "CreateKey", "EnumKey" } },
            { "Win32_Service", new[] { "StartService", "StopService", "ChangeStartMode", "Change" } },
            { "TPLicenses", new[] { "GetLics" } },
        };

        private static readonly string[] m_ChangeParameters = { "DisplayName", "PathName", "StartMode", "StartName", "ServiceDependencies" };

        public static void CheckMethod(string className, string methodName)
        {
            string[] methods;
            if (!m_Methods.TryGetValue(className ?? string.Empty, out methods) || !methods.Contains(methodName, StringComparer.OrdinalIgnoreCase))
            {
                throw new ManagementException("Invalid method " + className + "." + methodName);
            }
        }

        public static ManagementBaseObject InvokeStatic(string wmiNamespace, string className, string methodName, ManagementBaseObject inParameters)
        {
            ManagementBaseObject outParameters = new ManagementBaseObject();
            if (Repository.Same(className, "TPLicenses"))
            {
                Repository.Use(d => Repository.FindClass(d, wmiNamespace, className), false);
                outParameters["returnValue"] = 0;
                return outParameters;
            }
            if (Repository.Same(className, "StdRegProv"))
            {
                outParameters["returnValue"] = Registry(methodName, inParameters.m_Properties, outParameters);
                return outParameters;
            }
            throw new ManagementException("Method " + methodName + " needs an instance.");
        }

        public static ManagementBaseObject InvokeInstance(ManagementObject instance, string methodName, ManagementBaseObject inParameters)
        {
            Dictionary<string, object> properties = instance.m_Properties;
            uint returnValue = 0;
            string state = Convert.ToString(properties.ContainsKey("State") ? properties["State"] : null);
            switch (methodName.ToLowerInvariant())
            {
                // The state changes at once in this stub, with no StartPending or StopPending step
                // and no service program run, unlike a Windows service.
                case "startservice":
                    if (state == "Running") returnValue = 10;
                    else { properties["State"] = "Running"; properties["Started"] = true; }
                    break;
                case "stopservice":
                    if (state == "Stopped") returnValue = 5;
                    else { properties["State"] = "Stopped"; properties["Started"] = false; }
                    break;
                case "changestartmode":
                    properties["StartMode"] = inParameters["StartMode"];
                    break;
                default:
                    // Only these five parameters are applied in this stub; Win32_Service.Change
                    // also takes others, such as StartPassword and ServiceType, which are ignored
                    // here.
                    foreach (string name in m_ChangeParameters)
                    {
                        if (inParameters.m_Properties.ContainsKey(name) && inParameters.m_Properties[name] != null)
                        {
                            properties[name] = inParameters.m_Properties[name];
                        }
                    }
                    break;
            }
            instance.Put();
            ManagementBaseObject outParameters = new ManagementBaseObject();
            outParameters["returnValue"] = returnValue;
            return outParameters;
        }

        /// <summary>StdRegProv: 0 on success, 1 for a missing value, 2 for a missing key.</summary>
        private static uint Registry(string methodName, Dictionary<string, object> inParameters, ManagementBaseObject outParameters)
        {
            // hDefKey must be passed in this stub, unlike StdRegProv, which defaults it to
            // HKEY_LOCAL_MACHINE.
            RegistryHive hive = (RegistryHive)unchecked((int)Convert.ToUInt32(inParameters["hDefKey"]));
            string subKeyName = Convert.ToString(inParameters["sSubKeyName"]);
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            {
                if (Repository.Same(methodName, "CreateKey"))
                {
                    baseKey.CreateSubKey(subKeyName).Close();
                    return 0;
                }

                bool write = methodName.StartsWith("Set", StringComparison.OrdinalIgnoreCase);
                using (RegistryKey key = baseKey.OpenSubKey(subKeyName, write))
                {
                    if (key == null)
                    {
                        return 2;
                    }
                    if (Repository.Same(methodName, "EnumKey"))
                    {
                        outParameters["sNames"] = key.GetSubKeyNames();
                        return 0;
                    }

                    string valueName = Convert.ToString(inParameters["sValueName"]);
                    switch (methodName.ToLowerInvariant())
                    {
                        case "setstringvalue": key.SetValue(valueName, inParameters["sValue"], RegistryValueKind.String); return 0;
                        case "setmultistringvalue": key.SetValue(valueName, inParameters["sValue"], RegistryValueKind.MultiString); return 0;
                        case "setdwordvalue": key.SetValue(valueName, unchecked((int)Convert.ToUInt32(inParameters["uValue"])), RegistryValueKind.DWord); return 0;
                        case "setbinaryvalue": key.SetValue(valueName, inParameters["uValue"], RegistryValueKind.Binary); return 0;
                    }

                    object value = key.GetValue(valueName);
                    if (value == null)
                    {
                        return 1;
                    }
                    // The value's registry type is not checked in this stub, so a Get method reads
                    // any kind of value; StdRegProv fails when the type does not match the method.
                    switch (methodName.ToLowerInvariant())
                    {
                        case "getdwordvalue": outParameters["uValue"] = unchecked((uint)Convert.ToInt32(value)); break;
                        case "getbinaryvalue": outParameters["uValue"] = value; break;
                        default: outParameters["sValue"] = value; break;
                    }
                    return 0;
                }
            }
        }
    }
}

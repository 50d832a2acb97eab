/*
 * Reads and writes registry keys and values through the WMI StdRegProv class in the root\default
 * namespace instead of opening the registry directly. Connect builds the ManagementClass that
 * every other instance operation checks first, throwing when it is null, so Connect must run
 * before any read, write or enumeration; Dispose returns the object to that unconnected state.
 * GetValue and SetValue pick a StdRegProv method and parameter name from the RegistryValueKind,
 * fill hDefKey, sSubKeyName and sValueName, invoke it and interpret the numeric returnValue. The
 * typed getters all funnel through GetValue, and SetValue creates a missing key with CreateKey and
 * then retries.
 */
using System;
using System.Management;
using System.Reflection;
using System.Text;
using Microsoft.Win32;

namespace DalroTo.Common
{
    /// <summary>
    /// Implements IDisposable so that a using block releases the StdRegProv class object through
    /// Disconnect.
    /// </summary>
    public class WmiRegistry : IDisposable
    {
        /// <summary>
        /// Assigned only by Connect and Disconnect; null means not connected. Subclasses can read
        /// it but cannot assign it.
        /// </summary>
        protected ManagementClass ManagementClass
        {
            get;
            private set;
        }

        /// <summary>
        /// Only logs. No WMI connection exists until Connect runs, so every operation except
        /// Dispose and the static GetDefKeyFromRegistryHive throws until then.
        /// </summary>
        public WmiRegistry()
        {
            logger.Trace("WmiRegistry...");
            try
            {
                logger.Info("Created new instance of WmiRegistry.");
            }
            finally
            {
                logger.Trace("WmiRegistry...finished.");
            }
        }

        /// <summary>
        /// Rejects null credentials before touching WMI. The scope comes from WmiHelper.GetScope
        /// for root\default, and the class object is bound to that scope. If either call throws,
        /// the exception propagates before ManagementClass is assigned.
        /// </summary>
        public void Connect(WmiCredentials wmiCredentials)
        {
            logger.Trace("Connect...");
            try
            {
                if (wmiCredentials == null)
                {
                    logger.Error("The parameter 'wmiCredentials' is null.");
                    throw new ArgumentNullException("wmiCredentials");
                }

                // Create a ManagementScope object
                //
                ManagementScope managementScope = WmiHelper.GetScope(wmiCredentials, "root\\default");

                // Connect to WMI namespace [namespace path]
                // 
                logger.Info("Create ManagementPath '{0}'.", "StdRegProv");
                // A relative path that names only the class; the namespace comes from the scope
                // passed in the next step.
                ManagementPath namespacePath = new ManagementPath("StdRegProv");

                // Get a ManagementClass object
                //
                logger.Info("Create ManagementClass.");
                ManagementClass = new ManagementClass(managementScope, namespacePath, null);

                logger.Info("Connected.");
            }
            finally
            {
                logger.Trace("Connect...finished.");
            }
        }

        /// <summary>
        /// Disposes the class object and clears the reference, so later calls fail the
        /// not-connected check instead of using a disposed object. A second call finds null and
        /// only logs.
        /// </summary>
        protected void Disconnect()
        {
            logger.Trace("Disconnect...");
            try
            {
                // Only if not disconnected yet.
                //
                if (ManagementClass == null)
                {
                    logger.Info("Already disconnected.");

                    return;
                }

                ManagementClass.Dispose();
                ManagementClass = null;

                logger.Info("Disconnected.");
            }
            finally
            {
                logger.Trace("Disconnect...finished.");
            }
        }

        /// <summary>
        /// Returns the stored value as an object whose runtime type is whatever StdRegProv put in
        /// the out parameter, or defaultValue when the value is missing. Only String, DWord,
        /// MultiString and Binary are mapped; any other kind, such as ExpandString or QWord,
        /// throws. Unlike SetValue, an empty valueName is rejected here. A null defaultValue also
        /// throws, which makes the string, array and binary wrappers throw when given a null
        /// default.
        /// </summary>
        public object GetValue(RegistryHive rootKey, string subKeyPath, string valueName, RegistryValueKind valueKind, object defaultValue)
        {
            logger.Trace("GetValue...");
            // Starts as the default so that the missing-value branch below can return it without
            // reassigning.
            object returnValue = defaultValue;
            ManagementBaseObject inParams = null;
            ManagementBaseObject outParams = null;

            try
            {
                // Make sure we are connected.
                // 
                if (ManagementClass == null)
                {
                    string errorMessage = "Not connected to WMI provider.";
					logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                // Checks everything.
                //
                if (string.IsNullOrEmpty(subKeyPath))
                {
					logger.Error("The parameter 'subKeyPath' is null or emtpy.");
					throw new ArgumentNullException("subKeyPath");
                }

                if (string.IsNullOrEmpty(valueName))
                {
					logger.Error("The parameter 'valueName' is null or emtpy.");
					throw new ArgumentNullException("valueName");
                }

				if (defaultValue == null)
				{
					logger.Error("The parameter 'defaultValue' is null.");
					throw new ArgumentNullException("defaultValue");
				}

                // Pointer to a handle that contains the defined key closes.
				uint hDefKey = GetDefKeyFromRegistryHive(rootKey);
                
				string methodName = null;
                string outParameterName = null;

                // Both text kinds read sValue, while the numeric and byte kinds read uValue; for
                // example, Binary calls GetBinaryValue and reads uValue.
                switch (valueKind)
                {
                    case RegistryValueKind.String:
                    methodName = "GetStringValue";
						outParameterName = "sValue";
                    break;
                    case RegistryValueKind.DWord:
					methodName = "GetDWORDValue";
						outParameterName = "uValue";
                    break;
                    case RegistryValueKind.MultiString:
					methodName = "GetMultiStringValue";
						outParameterName = "sValue";
                    break;
                    case RegistryValueKind.Binary:
					methodName = "GetBinaryValue";
						outParameterName = "uValue";
                    break;
                    default:
					string errorMessage = string.Format("The RegistryValueKind '{0}' is not supported.", valueKind);
					logger.Error(errorMessage);
					throw new Exception(errorMessage);
                }

				// Parameter prepares.
				logger.Info("Get method parameters for method '{0}'.", methodName);
                // A fresh in-parameter object for the chosen method. It and the output object are
                // disposed in the finally block, whether or not an exception is thrown.
                inParams = ManagementClass.GetMethodParameters(methodName);

                if (inParams == null)
                {
                    string errorMessage = string.Format("The method parameters for method '{0}' are null.", methodName);

					logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

				logger.Info("Set method parameter hDefKey to '{0}'.", hDefKey);
				// hDefKey carries the predefined root handle from GetDefKeyFromRegistryHive, for
				// example 0x80000002 for LocalMachine.
				inParams.SetPropertyValue("hDefKey", hDefKey);
				logger.Info("Set method parameter sSubKeyName to '{0}'.", subKeyPath);
				inParams.SetPropertyValue("sSubKeyName", subKeyPath);
				logger.Info("Set method parameter sValueName to '{0}'.", valueName);
				inParams.SetPropertyValue("sValueName", valueName);

                // Method call.
                logger.Info("Invoke method '{0}' with parameters.", methodName);
                outParams = ManagementClass.InvokeMethod(methodName, inParams, null);

                if (outParams == null)
                {
                    string errorMessage = string.Format("The output parameters for method '{0}' are null.", methodName);

					logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                // returnValue is the method's status code, separate from the data. The data is
                // read from the out parameter only when this status is zero.
                object returnValueObject = outParams.GetPropertyValue("returnValue");

                if (returnValueObject == null)
                {
                    string errorMessage = string.Format("The return value object of method '{0}' is null.", methodName);

					logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                // Unboxing requires the boxed object to be exactly a uint; any other boxed numeric
                // type throws InvalidCastException here.
                uint wmiReturnCode = (uint)returnValueObject;

                if (wmiReturnCode == 0u)
                {
					logger.Info("Get out parameter '{0}'.", outParameterName);

                    // A successful call can still yield a null out parameter, and that case also
                    // falls back to defaultValue.
                    returnValue = outParams.GetPropertyValue(outParameterName);

                    if (returnValue == null)
                    {
						logger.Info("The named value '{0}' is null. The default value will be used.", valueName);

                        returnValue = defaultValue;
                    }
                }
                else if (wmiReturnCode == 1u || wmiReturnCode == 2u)
                {
					// Codes 1 and 2 count as a missing value rather than an error, so returnValue
					// keeps defaultValue; every other nonzero code throws.
					logger.Info("The named value '{0}' does not exist. The default value will be used. WMI Return Code: {1}", valueName, wmiReturnCode);
                }
                else
                {
                    string errorMessage = string.Format("The value for '{0}' could not be determined. WMI Return Code: {1}", valueName, wmiReturnCode);

					logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

				logger.Info("{0}: '{1}'", valueName, returnValue);

                return returnValue;
            }
            finally
            {
                if (outParams != null)
                {
                    outParams.Dispose();
                }

                if (inParams != null)
                {
                    inParams.Dispose();
                }

				logger.Trace("GetValue...finished.");
            }
        }

        /// <summary>
        /// The as cast returns null rather than defaultValue when the value read is not a string.
        /// </summary>
        public string GetStringValue(RegistryHive rootKey, string subKeyPath, string valueName, string defaultValue)
        {
			logger.Trace("GetStringValue...");
			try
			{
				object valueObject = GetValue(rootKey, subKeyPath, valueName, RegistryValueKind.String, defaultValue);

				return valueObject as string;
			}
			finally
			{
				logger.Trace("GetStringValue...finished.");
			}
        }

        /// <summary>
        /// Returns the stored string array, or defaultValue when the value is missing. If the
        /// result is not a string array it becomes null, and the count is logged only for a real
        /// array.
        /// </summary>
        public string[] GetMultiStringValue(RegistryHive rootKey, string subKeyPath, string valueName, string[] defaultValue)
        {
			logger.Trace("GetMultiStringValue...");
			try
			{
				object valueObject = GetValue(rootKey, subKeyPath, valueName, RegistryValueKind.MultiString, defaultValue);

				string[] stringArray = valueObject as string[];

				if (stringArray != null) { logger.Info("{0} item(s) in '{1}'.", stringArray.Length, valueName); }

				return stringArray;
			}
			finally
			{
				logger.Trace("GetMultiStringValue...finished.");
			}
        }

        /// <summary>
        /// Flattens a multi-string value into one string, with each item followed by a line break,
        /// and falls back to defaultValue when the value is missing. For items a and b the result
        /// is a, newline, b, newline, trailing break included.
        /// </summary>
        public string GetMultiStringValue(RegistryHive rootKey, string subKeyPath, string valueName, string defaultValue)
        {
			logger.Trace("GetMultiStringValue...");
			try
			{
				// An empty array is passed as the default, so a missing value arrives as Length 0
				// and can be detected on the next line.
				string[] stringArray = GetMultiStringValue(rootKey, subKeyPath, valueName, new string[] { });
				if (stringArray.Length == 0) { return defaultValue; }

				StringBuilder sb = new StringBuilder(2048);
				// AppendLine adds Environment.NewLine after every item, the last one included. The
				// 2048 capacity is only an initial size and grows as needed.
				foreach (string item in stringArray) { sb.AppendLine(item); }

				string returnValue = sb.ToString();

				if (string.IsNullOrEmpty(returnValue)) { return defaultValue; }

				return returnValue;
			}
			finally
			{
				logger.Trace("GetMultiStringValue...finished.");
			}
        }

		/// <summary>
		/// The default is boxed as a uint, so the missing-value path unboxes cleanly below. A found
		/// value unboxes only if WMI returned it as a uint.
		/// </summary>
		public uint GetDWordValue(RegistryHive rootKey, string subKeyPath, string valueName, uint defaultValue)
        {
			logger.Trace("GetDWordValue...");
			try
			{
				object valueObject = GetValue(rootKey, subKeyPath, valueName, RegistryValueKind.DWord, defaultValue);

				return (uint)valueObject;
			}
			finally
			{
				logger.Trace("GetDWordValue...finished.");
			}
        }

		public bool GetBoolValue(RegistryHive rootKey, string subKeyPath, string valueName, bool defaultValue)
		{
			logger.Trace("GetBoolValue...");
			try
			{
				// Convert.ToUInt32 maps true to 1 and false to 0, so the default uses the same
				// encoding as a stored DWORD.
				uint defaultUInt32 = Convert.ToUInt32(defaultValue);
				uint returnValueUInt32 = GetDWordValue(rootKey, subKeyPath, valueName, defaultUInt32);
				// Any nonzero DWORD reads as true; a stored 5 returns true and a stored 0 returns
				// false.
				return Convert.ToBoolean(returnValueUInt32);
			}
			finally
			{
				logger.Trace("GetBoolValue...finished.");
			}
		}

		/// <summary>
		/// Reads a DWORD and reinterprets it as signed; the default is still passed as a uint.
		/// </summary>
		public int GetIntValue(RegistryHive rootKey, string subKeyPath, string valueName, uint defaultValue)
		{
			logger.Trace("GetIntValue...");
			try
			{
				uint returnValueUInt32 = GetDWordValue(rootKey, subKeyPath, valueName, defaultValue);

				// In the default unchecked context, values above int.MaxValue wrap; for example,
				// 0xFFFFFFFF becomes -1.
				return (int)returnValueUInt32;
			}
			finally
			{
				logger.Trace("GetIntValue...finished.");
			}
		}

		/// <summary>
		/// Returns null rather than defaultValue when the out parameter is not a byte array,
		/// because of the as cast.
		/// </summary>
		public byte[] GetBinaryValue(RegistryHive rootKey, string subKeyPath, string valueName, byte[] defaultValue)
        {
			logger.Trace("GetBinaryValue...");
			try
			{
				object valueObject = GetValue(rootKey, subKeyPath, valueName, RegistryValueKind.Binary, defaultValue);

				return valueObject as byte[];
			}
			finally
			{
				logger.Trace("GetBinaryValue...finished.");
			}
        }

        /// <summary>
        /// Writes value through the Set method that matches valueKind, passing value as given in
        /// sValue or uValue. When StdRegProv reports a missing key, the key is created and the
        /// write is retried.
        /// </summary>
        public void SetValue(RegistryHive rootKey, string subKeyPath, string valueName, object value, RegistryValueKind valueKind)
        {
            logger.Trace("SetValue...");
            ManagementBaseObject inParams = null;
            ManagementBaseObject outParams = null;

            try
            {
                // Make sure we are connected.
                //
                if (ManagementClass == null)
                {
                    string errorMessage = "Not connected to WMI provider.";
					logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                // Checks everything.
                //
                if (string.IsNullOrEmpty(subKeyPath))
                {
                    logger.Error("The parameter 'subKeyPath' is null or emtpy.");
                    throw new ArgumentNullException("subKeyPath");
                }

                // Only null is rejected, so an empty valueName is passed on to StdRegProv, unlike
                // in GetValue.
                if (valueName == null)
                {
                    logger.Error("The parameter 'valueName' is null.");
                    throw new ArgumentNullException("valueName");
                }

                // Pointer to a handle that contains the defined key closes.
                uint hDefKey = GetDefKeyFromRegistryHive(rootKey);

                string methodName = null;
                string inParameterName = null;

                switch (valueKind)
                {
                    case RegistryValueKind.String:
                        methodName = "SetStringValue";
                        inParameterName = "sValue";
                        break;

                    case RegistryValueKind.DWord:
                        methodName = "SetDWORDValue";
                        inParameterName = "uValue";
                        break;

                    case RegistryValueKind.MultiString:
                        methodName = "SetMultiStringValue";
                        inParameterName = "sValue";
                        break;

                    case RegistryValueKind.Binary:
                        methodName = "SetBinaryValue";
                        inParameterName = "uValue";
                        break;

                    default:
                        string errorMessage = string.Format("The RegistryValueKind '{0}' is not supported.", valueKind);
						logger.Error(errorMessage);
                        throw new Exception(errorMessage);
                }

				// Parameter prepares.
				logger.Info("Get method parameters for method '{0}'.", methodName);
                inParams = ManagementClass.GetMethodParameters(methodName);

                if (inParams == null)
                {
                    string errorMessage = string.Format("The method parameters for method '{0}' are null.", methodName);

					logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

				logger.Info("Set method parameter hDefKey to '{0}'.", hDefKey);
				inParams.SetPropertyValue("hDefKey", hDefKey);
				logger.Info("Set method parameter sSubKeyName to '{0}'.", subKeyPath);
				inParams.SetPropertyValue("sSubKeyName", subKeyPath);
				logger.Info("Set method parameter sValueName to '{0}'.", valueName);
				inParams.SetPropertyValue("sValueName", valueName);

				logger.Info("Set method parameter {0} to '{1}'.", inParameterName, value);
				// value is set after the three common parameters, and this same inParams object is
				// reused on every retry below.
				inParams.SetPropertyValue(inParameterName, value);

                // Repeats the invocation until it returns 0 or a code other than 2; the loop ends
                // only through break or an exception.
                while (true)
                {
                    // Method call.
					logger.Info("Invoke method '{0}' with parameters.", methodName);
                    outParams = ManagementClass.InvokeMethod(methodName, inParams, null);

                    if (outParams == null)
                    {
                        string errorMessage = string.Format("The output parameters for method '{0}' are null.", methodName);

						logger.Error(errorMessage);
                        throw new Exception(errorMessage);
                    }

                    object returnValue = outParams.GetPropertyValue("returnValue");

                    if (returnValue == null)
                    {
                        string errorMessage = string.Format("The return value object of method '{0}' is null.", methodName);

						logger.Error(errorMessage);
                        throw new Exception(errorMessage);
                    }

                    uint wmiReturnCode = (uint)returnValue;

                    if (wmiReturnCode == 0u)
                    {
						logger.Info("Value '{0}' was set to '{1}'.", valueName, value);
                        break;
                    }
                    else if (wmiReturnCode == 2u)
                    {
                        // Code 2 is treated as a missing key. CreateKey runs with the same root
                        // and path, and the same inParams are invoked again. If CreateKey fails it
                        // throws, which also ends the loop.
                        logger.Info("The key '{0}' does not exist. It must be created first.", subKeyPath);
						CreateKey(rootKey, subKeyPath);
                        continue;
                    }
                    else
                    {
                        // Any other nonzero code ends the write with an exception whose message
                        // carries the value and the code.
                        string errorMessage = string.Format("The value '{0}' for '{1}' could not be set. WMI Error Constant: {2}", value, valueName, wmiReturnCode);
						logger.Error(errorMessage);
                        throw new Exception(errorMessage);
                    }
                }
            }
            finally
            {
                if (outParams != null)
                {
                    outParams.Dispose();
                }

                if (inParams != null)
                {
                    inParams.Dispose();
                }

                logger.Trace("SetValue...finished.");
            }
        }

        /// <summary>
        /// Creates subKeyPath under the root through the StdRegProv CreateKey method; any nonzero
        /// return code throws. SetValue calls this to recover from code 2.
        /// </summary>
        public void CreateKey(RegistryHive rootKey, string subKeyPath)
        {
            logger.Trace("CreateKey...");
            ManagementBaseObject inParams = null;
            ManagementBaseObject outParams = null;

            try
            {
                // Make sure we are connected.
                //
                if (ManagementClass == null)
                {
                    string errorMessage = "Not connected to WMI provider.";
					logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                // Checks everything.
                //
                if (string.IsNullOrEmpty(subKeyPath))
                {
					logger.Error("The parameter 'subKeyPath' is null or emtpy.");
					throw new ArgumentNullException("subKeyPath");
                }

                // Pointer to a handle that contains the defined key closes.
                uint hDefKey = GetDefKeyFromRegistryHive(rootKey);

				// Parameter prepares.
                string methodName = "CreateKey";

				logger.Info("Get method parameters for method '{0}'.", methodName);
                inParams = ManagementClass.GetMethodParameters(methodName);

                if (inParams == null)
                {
                    string errorMessage = string.Format("The method parameters for method '{0}' are null.", methodName);

					logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

				logger.Info("Set method parameter hDefKey to '{0}'.", hDefKey);
				inParams.SetPropertyValue("hDefKey", hDefKey);
				logger.Info("Set method parameter sSubKeyName to '{0}'.", subKeyPath);
				inParams.SetPropertyValue("sSubKeyName", subKeyPath);

                // Method call.
				logger.Info("Invoke method '{0}' with parameters.", methodName);
                outParams = ManagementClass.InvokeMethod(methodName, inParams, null);

                if (outParams == null)
                {
                    string errorMessage = string.Format("The output parameters for method '{0}' are null.", methodName);

					logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                object returnValue = outParams.GetPropertyValue("returnValue");

                if (returnValue == null)
                {
                    string errorMessage = string.Format("The return value object of method '{0}' is null.", methodName);

					logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                uint wmiReturnCode = (uint)returnValue;

                if (wmiReturnCode != 0u)
                {
                    string errorMessage = string.Format("The key '{0}' could not be created. WMI Error Constant: {1}", subKeyPath, wmiReturnCode);

					logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                logger.Info("Created key '{0}'.", subKeyPath);
            }
            finally
            {
                if (outParams != null)
                {
                    outParams.Dispose();
                }

                if (inParams != null)
                {
                    inParams.Dispose();
                }

                logger.Trace("CreateKey...finished.");
            }
        }

        /// <summary>
        /// Static, so it works without a connection. Maps each listed hive to its predefined handle
        /// constant; for example, CurrentUser yields 0x80000001. PerformanceData, and any value
        /// outside the listed cases, throws.
        /// </summary>
        public static uint GetDefKeyFromRegistryHive(RegistryHive registryHive)
		{
			logger.Trace("GetDefKeyFromRegistryHive...");
			try
			{
				logger.Info("RegistryHive: '{0}'", registryHive);

				uint returnValue = 0;

				switch (registryHive)
				{
					case RegistryHive.ClassesRoot: returnValue = HKEY_CLASSES_ROOT; break;
					case RegistryHive.CurrentUser: returnValue = HKEY_CURRENT_USER; break;
					case RegistryHive.LocalMachine: returnValue = HKEY_LOCAL_MACHINE; break;
					case RegistryHive.Users: returnValue = HKEY_USERS; break;
					case RegistryHive.CurrentConfig: returnValue = HKEY_CURRENT_CONFIG; break;
					case RegistryHive.DynData: returnValue = HKEY_DYN_DATA; break;

					default:
					string errorMessage = string.Format("The RegistryHive '{0}' is not supported.", registryHive);
					logger.Error(errorMessage);
					throw new Exception(errorMessage);
				}

				return returnValue;
			}
			finally
			{
				logger.Trace("GetDefKeyFromRegistryHive...finished.");
			}
		}

        /// <summary>
        /// Returns the subkey names of subKeyPath. Unlike GetValue, it has no missing-key fallback:
        /// any nonzero code, a null sNames or a non-array value throws.
        /// </summary>
        public string[] EnumKey(RegistryHive rootKey, string subKeyPath)
        {
			logger.Trace("EnumKey...");
            ManagementBaseObject inParams = null;
            ManagementBaseObject outParams = null;

            try
            {
                if (ManagementClass == null)
                {
                    string errorMessage = "Not connected to WMI provider.";
					logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                if (string.IsNullOrEmpty(subKeyPath))
                {
					logger.Error("The parameter 'subKeyPath' is null or emtpy.");
					throw new ArgumentNullException("subKeyPath");
                }

                // Pointer to a handle that contains the defined key closes.
                uint hDefKey = GetDefKeyFromRegistryHive(rootKey);

				// Parameter prepares.
				string methodName = "EnumKey";
                // Name of the out parameter that holds the names; it is also used in the error
                // messages.
                string parameter = "sNames";

				logger.Info("Get method parameters for method '{0}'.", methodName);
                inParams = ManagementClass.GetMethodParameters(methodName);

                if (inParams == null)
                {
                    string errorMessage = string.Format("The method parameters for method '{0}' are null.", methodName);

					logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

				logger.Info("Set method parameter hDefKey to '{0}'.", hDefKey);
				inParams.SetPropertyValue("hDefKey", hDefKey);
				logger.Info("Set method parameter sSubKeyName to '{0}'.", subKeyPath);
				inParams.SetPropertyValue("sSubKeyName", subKeyPath);

                // Method call.
				logger.Info("Invoke method '{0}' with parameters.", methodName);
                outParams = ManagementClass.InvokeMethod(methodName, inParams, null);

                if (outParams == null)
                {
                    string errorMessage = string.Format("The output parameters for method '{0}' are null.", methodName);

					logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                object returnValue = outParams.GetPropertyValue("returnValue");

                if (returnValue == null)
                {
                    string errorMessage = string.Format("The return value object of method '{0}' is null.",
                                                        methodName);

					logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                uint wmiReturnCode = (uint)returnValue;

                if (wmiReturnCode != 0u)
                {
                    string errorMessage = string.Format("The value for '{0}' could not be determined. WMI Return Code: {1}",
                                                        parameter, wmiReturnCode);

					logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

				logger.Info("Get out parameter '{0}'.", parameter);

                object subKeyNames = outParams.GetPropertyValue(parameter);

                if (subKeyNames == null)
                {
                    string errorMessage = string.Format("The value for '{0}' is null.", parameter);

					logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                // as yields null for any type other than string[], and the next check turns that
                // into an exception.
                string[] subKeyNamesArray = subKeyNames as string[];

                if (subKeyNamesArray == null)
                {
                    string errorMessage = string.Format("The value for '{0}' is not an string array.", parameter);

					logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }

                logger.Info("Subkey names count: '{0}'", subKeyNamesArray.Length);

                return subKeyNamesArray;
            }
            finally
            {
                if (outParams != null)
                {
                    outParams.Dispose();
                }

                if (inParams != null)
                {
                    inParams.Dispose();
                }

				logger.Trace("EnumKey...finished.");
            }
        }

        /// <summary>
        /// Only disconnects. The instance ends in the same unconnected state as after construction,
        /// so Connect can be called on it again.
        /// </summary>
        public void Dispose()
        {
			logger.Trace("Dispose...");
            try
            {
				Disconnect();

				logger.Info("Disposed WmiRegistry.");
            }
            finally
            {
				logger.Trace("Dispose...finished.");
            }
        }

		#region Registry
		// Constants from winreg.h
		public const uint HKEY_CLASSES_ROOT = 0x80000000;
		/// <summary>
		/// Predefined root handles used as hDefKey. The 0x80000004 slot has no constant here, and
		/// GetDefKeyFromRegistryHive has no case for PerformanceData.
		/// </summary>
		public const uint HKEY_CURRENT_USER = 0x80000001;
		public const uint HKEY_LOCAL_MACHINE = 0x80000002;
		public const uint HKEY_USERS = 0x80000003;
		public const uint HKEY_CURRENT_CONFIG = 0x80000005;
		public const uint HKEY_DYN_DATA = 0x80000006;
		#endregion Registry

        /// <summary>
        /// Static, so every instance and the static mapper write to the same logger.
        /// </summary>
        private static BaseLogger logger = new BaseLogger("DalroTo.Common", "WmiRegistry");
    }
}

using System;
using System.Management;
using DalroTo.Common.Logging;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.Diagnostics;

namespace DalroTo.VelmeBex.EVTANEX
{
    /// <summary>
    /// WMITracking: Performs operations on the WMI-handler class of tplogoutput
    /// It contains all static values, which are needed to set up the connection string to the tracking server
    /// </summary>
    public class WMITrackingHelper
    {
        private static DalroTo.Common.Logging.Logger logger = new DalroTo.Common.Logging.Logger("PropPageTrackingControl");

        /// <summary>
        /// Key INSTANCENAME, used in the connection string 
        /// </summary>
        private const string INSTANCENAME = "InstanceName";

        /// <summary>
        /// Key SERVERNAME, used in the connection string   
        /// </summary> 
        private const string SERVERNAME = "ServerName";

        /// <summary>
        /// Key DATABASENAME, used in the connection string
        /// </summary>
        private const string DATABASENAME = "database_name";

        /// <summary>
        /// Key for server in connection string
        /// </summary>
        public const string CONNSTRSERVER = "Data Source";

        /// <summary>
        /// Key for database in connection string
        /// </summary>
        public const string CONNSTRDATABASE = "Initial Catalog";

        /// <summary>
        /// Integrated security
        /// </summary>
        public const string CONNSTRWINAUTH = "Integrated Security";

        /// <summary>
        /// Encryption
        /// </summary>
        public const string CONNSTRENCRYPT = "Encrypt";

        /// <summary>
        /// Server certificate
        /// </summary>
        public const string CONNSTRTRSERVERCERT = "TrustServerCertificate";

        /// <summary>
        /// User name
        /// </summary>
        public const string CONNSTRUSERID = "User ID";

        /// <summary>
        /// User password
        /// </summary>
        private const string CONNSTRPASSWORD = "Password";

        /// <summary>
        /// Retrieves the tracking connection string per WMI
        /// </summary>
        /// <param name="server">IP or Server Name</param>
        /// <returns>Connection string otherwise empty string</returns>
        public static string GetTrackingConnectionString(string server)
        {
            logger.Trace("GetTrackingConnectionString...");
            string connstr;

            try
            {
                WMITrackingMethods wmimethods = new WMITrackingMethods(server);
                connstr = wmimethods.GetTrackingConnectionstring();

                logger.Info("The tracking connection string is read");
            }
            catch (Exception ex)
            {
                logger.Error("Tracking connection information could not be obtained. Message: " + ex.Message);
                return String.Empty;
            }

            return connstr ?? String.Empty;
        }

        /// <summary>
        /// Cut DataSource and initial catalog out of the connection string
        /// </summary>
        /// <param name="connStr">Connection string to search through</param>
        /// <returns>String array with server:[0] and database:[1]</returns>
        public static string[] ParseServerAndDatabase(string connStr)
        {
            logger.Trace("ParseServerAndDatabase...");

            //parse server and instance name in case of named instance; it's not verified wether they are right
            string[] serverAndDatabase = new string[2];
            // Entries are matched by substring, so a key that merely contains "Data Source" or
            // "Initial Catalog" also matches, and a later match overwrites an earlier one; keys
            // not found leave their slot null.
            foreach (string entry in connStr.Split(';'))
            {
                //extract values of server and instance
                if (entry.Contains(CONNSTRSERVER))
                {
                    //server name is followed by a comma and a port
                    if (entry.Substring(entry.IndexOf('=')).IndexOf(',') > 0)
                    {
                        // For "Data Source=SRV\SQL,1433" the part from '=' is "=SRV\SQL,1433";
                        // taking from index 1 up to the comma yields "SRV\SQL" and drops the port.
                        serverAndDatabase[0] = entry.Substring(entry.IndexOf('=')).Substring(1, entry.Substring(entry.IndexOf('=')).IndexOf(',') - 1);
                    }
                    else
                    {
                        // server name is available e.g. SERVER\SQLEXPRESS
                        serverAndDatabase[0] = entry.Substring(entry.IndexOf('=') + 1);
                    }
                }
                else if (entry.Contains(CONNSTRDATABASE))
                {
                    // Everything after the first '=' is the database name, so "Initial
                    // Catalog=Track" gives "Track".
                    serverAndDatabase[1] = entry.Substring(entry.IndexOf('=') + 1, entry.Length - (entry.IndexOf('=') + 1));
                }
            }

            return serverAndDatabase;
        }

        /// <summary>
        /// Checks whether the tracking service is running at the time of the method call.
        /// </summary>
        /// <param name="server">The server for which to decide whether tracking is installed</param>
        /// <returns>true if tracking service is installed and running';false otherwise</returns>
        public static bool IsTrackingInstalledAndRunning(string server)
        {
            logger.Trace("IsTrackingInstalledAndRunning...");
            try
            {

                ManagementScope scope = new ManagementScope(@"\\" + server + @"\root\CIMV2");
                scope.Connect();
                ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_Service " +
                    "WHERE Name='TPTrackSvc'");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
                ManagementObjectCollection results = searcher.Get();
                searcher.Dispose();
                // No service named TPTrackSvc on the server counts as not installed.
                if (results.Count == 0)
                {
                    logger.Error("Query for tracking service returned 0 results.");
                    results.Dispose();
                    return false;
                }
                // Every matching service must report "Running"; one in any other state makes the
                // whole check false.
                foreach (ManagementObject queryObj in results)
                {
                    String status = queryObj.GetPropertyValue("State").ToString();
                    if (status != "Running")
                    {
                        logger.Error("The tracking service is not running.");
                        results.Dispose();
                        return false;
                    }
                }
                results.Dispose();
            }
            catch (Exception ex)
            {
                logger.Error("Error retrieving results for tracking service. Exception: " + ex.Message);
                // Connection or query failures are treated the same as a stopped service.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the tracking status from the registry.
        /// </summary>
        /// <param name="server">The server on which the tracking service must be running</param>
        /// <returns>registry value
        /// possible values:
        /// TRACKING_ERROR: error (no status could be read)
        /// TRACKING_NOTAVAILABLE: tracking service is not running
        /// TRACKING_OFF: tracking off
        /// TRACKING_ON: tracking on
        /// TRACKING_VALUEUNKNOWN: registry value found but not known</returns>
        public static TRACKING_STATUS ReadTrackingStatus(string server)
        {
            bool trackingRunning;
            try
            {
                logger.Trace("ReadTrackingStatus...");
                //check if the service is installed; if it is, read the registry value
                trackingRunning = IsTrackingInstalledAndRunning(server);

                
                // The registry flags are read only when the service is running, so a stopped
                // service reports not available even if the flags are set.
                if (!trackingRunning)
                {
                    logger.Warn("The tracking service is not operational, the tracking status will be read.");
                    return TRACKING_STATUS.TRACKING_NOTAVAILABLE;
                }
                else
                {
                    // These keys are on the local machine, not on the server that was checked;
                    // CreateSubKey creates them if absent and needs write access even for reading.
                    RegistryKey trackSubkey = Registry.LocalMachine.CreateSubKey(@"Software\Dalroto\TPView");
                    RegistryKey ppSubKey    = Registry.LocalMachine.CreateSubKey(@"Software\Dalroto\TPFMSISAPIExtension");

                    // -1 is the default for a missing value; a value that is not an int makes the
                    // cast throw and the result becomes an error.
                    int tpViewTrackingRegValue = (int)trackSubkey.GetValue("Tracking", -1);
                    int ppTrackingRegValue = (int)ppSubKey.GetValue("Tracking", -1);
                    trackSubkey.Close();
                    ppSubKey.Close();
                    logger.Info("ppTrackingRegValue {0}", ppTrackingRegValue);
                    logger.Info("tpViewTrackingRegValue {0}", tpViewTrackingRegValue);

                    // Both flags must agree: 0 and 0 means off, 2 and 2 means on, and any mix or
                    // other number is unknown.
                    if (ppTrackingRegValue == (int)TRACKING_VALUE.TRACKING_VALUE_OFF && tpViewTrackingRegValue == (int)TRACKING_VALUE.TRACKING_VALUE_OFF)
                    {
                        return TRACKING_STATUS.TRACKING_OFF;
                    }
                    else if (ppTrackingRegValue == (int)TRACKING_VALUE.TRACKING_VALUE_ON && tpViewTrackingRegValue == (int)TRACKING_VALUE.TRACKING_VALUE_ON)
                    {
                        return TRACKING_STATUS.TRACKING_ON;
                    }
                    else
                    {
                        return TRACKING_STATUS.TRACKING_VALUEUNKNOWN;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.StackTrace);
                return TRACKING_STATUS.TRACKING_ERROR;
            }
        }

        /// <summary>
        /// Sets the registry flag on the aggregation and database server
        /// </summary>
        /// <param name="server">The server on which the tracking service must be running</param>
        /// <param name="status">to which value the flag should be set</param>
        public static bool SetTrackingStatus(string server, TRACKING_STATUS status)
        {
            try
            {
                logger.Trace("SetTrackingStatus...");
                //check the status for valid value
                if (status != TRACKING_STATUS.TRACKING_OFF && status != TRACKING_STATUS.TRACKING_ON)
                {
                    logger.Error("The tracking status of '{0}' is invalid.", (int)status);
                    return false;
                }

                bool trackingRunning = IsTrackingInstalledAndRunning(server);
                if (!trackingRunning)
                {
                    logger.Warn("The tracking service is not operational, the tracking status will not be set.");
                    return false;
                }

                // Both flags are written to the local registry, in the same 0 or 2 encoding that
                // ReadTrackingStatus expects.
                RegistryKey trackSubkey = Registry.LocalMachine.CreateSubKey(@"Software\Dalroto\TPView");
                RegistryKey ppSubKey = Registry.LocalMachine.CreateSubKey(@"Software\Dalroto\TPFMSISAPIExtension");

                if (status == TRACKING_STATUS.TRACKING_ON)
                {
                    logger.Info("Switch tracking on");
                    // If the second write throws, the first flag stays changed and the two flags
                    // disagree until set again.
                    trackSubkey.SetValue("Tracking", (int)TRACKING_VALUE.TRACKING_VALUE_ON);
                    ppSubKey.SetValue("Tracking", (int)TRACKING_VALUE.TRACKING_VALUE_ON);
                }
                else
                {
                    logger.Info("Switch tracking off");
                    trackSubkey.SetValue("Tracking", (int)TRACKING_VALUE.TRACKING_VALUE_OFF);
                    ppSubKey.SetValue("Tracking", (int)TRACKING_VALUE.TRACKING_VALUE_OFF);
                }
                trackSubkey.Close();
                ppSubKey.Close();
            }
            catch (Exception ex)
            {
                logger.Error(ex.StackTrace);
                return false;
            }
            return true;
        }
    }
}

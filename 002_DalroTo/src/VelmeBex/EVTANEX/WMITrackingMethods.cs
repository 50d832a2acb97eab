/*
 * Reads and writes the tracking database settings held by the WMI class TPTrackSvc in the
 * \root\dalroto namespace of a given server. The constructor builds one path and one scope that
 * the methods share; the scope carries the server name as a "TPServerName" context value.
 * GetTrackingConnectionstring connects that scope and queries every TPTrackSvc instance.
 * SetTrackingConnectionString and SetPassword instead bind a ManagementClass to the stored path,
 * then write one property on each instance and commit it with Put. Every method logs a failure and
 * returns null or false rather than throwing.
 */
using System;
using DalroTo.Common.Logging;
using System.Management;

namespace DalroTo.VelmeBex.EVTANEX
{
    internal class WMITrackingMethods
    {
        private DalroTo.Common.Logging.Logger logger = new DalroTo.Common.Logging.Logger("WMITrackingMethods");

        string m_server;
        int m_tryWmi;

        /// <summary>
        /// Holds the result of the latest query; each call to GetTrackingConnectionstring replaces
        /// it.
        /// </summary>
        ManagementObjectCollection m_retCollection;

        ManagementPath m_path;
        ManagementScope m_scope;
        ManagementClass m_class;

        public WMITrackingMethods(string server)
        {
            logger.Trace("WMITrackingMethods...");
            m_server = server;

            // The named value goes into ConnectionOptions.Context, so operations made through
            // m_scope pass the server name to the WMI provider.
            ManagementNamedValueCollection tmpContext = new ManagementNamedValueCollection();
            tmpContext.Add("TPServerName", server);
            ConnectionOptions conOptions = new ConnectionOptions();
            conOptions.Context = tmpContext;
                              
            string strPath = @"\\" + m_server + @"\root\dalroto";    // path to WMI
            m_path = new ManagementPath(strPath);                      // create the ManagementPath object
            m_scope = new ManagementScope(m_path, conOptions);         // create the ManagementScope object
            // The setter methods build their ManagementClass from m_path alone, so this class name
            // picks TPTrackSvc for them; the connection options above are not passed on that
            // route.
            m_path.ClassName = "TPTrackSvc";
            m_tryWmi = 0;                                              // counts WMI-access trials
        }

        /// <summary>
        /// Get the connection string for the tplogoutput database.
        /// </summary>
        /// <returns>the connection string, null if it could not be obtained</returns>
        public string GetTrackingConnectionstring()
        {
            logger.Trace("GetTrackingConnectionstring...");
            try
            {              
                // Connecting here, apart from the query, lets an unreachable server or namespace
                // be logged on its own and end the call with null.
                m_scope.Connect();
            }
            catch (Exception ex)
            {
                logger.Error("Fail to Connect\"{0}\"", ex.Message);
                return null;
            }

            ObjectQuery oQuery = null;
            try
            {
                oQuery = new ObjectQuery("SELECT * FROM TPTrackSvc");
             }
            catch (Exception ex)
            {
                logger.Error("ObjectQuery initialization Failed : \"{0}\"", ex.Message);
                return null;
            }

            ManagementObjectSearcher searcher = null;
            try
            {
                searcher = new ManagementObjectSearcher(m_scope, oQuery);
            }
            catch (Exception ex)
            {
                logger.Error("Building Query failed : \"{0}\"", ex.Message);
                return null;
            }

            string connStr = null;

            try
            {
                m_retCollection = searcher.Get();
                // An empty result, such as no TPTrackSvc instance being registered, is reported as
                // null, the same as any other failure.
                if (m_retCollection.Count == 0)
                {
                    logger.Error("Query returned 0 results");
                    return null;
                }

                // With several instances the last one's value wins. A ";" is appended, so "Data
                // Source=srv;Initial Catalog=db" becomes "Data Source=srv;Initial Catalog=db;". A
                // missing DBConnStr throws at ToString and ends in the catch below.
                foreach (ManagementObject oReturn in m_retCollection)
                {
                    connStr = oReturn["DBConnStr"].ToString() + ";";
                    logger.Info("Connection string obtained");
                }
            }
            catch (Exception ex)
            {
                // Every failed query is logged and returns null.
                logger.Error("Error retrieving results. Exception: " + ex.Message);
                if (m_tryWmi < 3)            // counts failed WMI queries
                {
                    m_tryWmi++;
                    return null;
                }
                else
                {
                    return null;
                }
            }

            // Count was checked above, so the loop has run at least once and set this value.
            return connStr;
        }

        /// <summary>
        /// Set a new connecting string to the tplogoutput database at fms.
        /// </summary>
        /// <param name="sqlConnectionString">connection string</param>
        public bool SetTrackingConnectionString(string sqlConnectionString)
        {
            logger.Trace("SetTrackingConnectionString...");
            try
            {
                EnumerationOptions eOpt = new EnumerationOptions();
                // EnumerateDeep false returns only direct instances of TPTrackSvc, not those of
                // derived classes, and the 90-second timeout bounds the enumeration.
                eOpt.EnumerateDeep = false;
                eOpt.Timeout = new TimeSpan(0, 0, 90);                              // set maximum time out

                m_class = new ManagementClass(m_path);                              // instance of management-class
                // If the class has no instances, nothing is written and the method still returns
                // true.
                foreach (ManagementObject o in m_class.GetInstances(eOpt))
                {
                    o.SetPropertyValue("DBConnStr", sqlConnectionString);
                    o.Put();
                    logger.Info("Connection string is set.");
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error SetConnStr. Exception: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Set a new password for the connection to the tplogoutput database at fms.
        /// </summary>
        /// <param name="password">password</param>
        public bool SetPassword(string password)
        {
            logger.Trace("SetPassword...");
            try
            {
                m_class = new ManagementClass(m_path);                               // instance of management-class

                if (m_class == null)
                {
                    logger.Error("Connection failed to " + m_server);
                    return false;
                }

                // Uses default enumeration options, so unlike SetTrackingConnectionString no
                // timeout is set here; each instance gets the same password.
                foreach (ManagementObject o in m_class.GetInstances())
                {
                    o.SetPropertyValue("DBPassword", password);                      // write new value to DBPassword-property         
                    o.Put();
                    logger.Info("Password is set");
                }
            }
            catch (Exception ex)
            {
                string szTemp = "Error SetPassword. Exception: " + ex.Message;
                logger.Error(szTemp);
                return false;// call failed, dont fail silent...   
            }
            return true;
        }

    }
}

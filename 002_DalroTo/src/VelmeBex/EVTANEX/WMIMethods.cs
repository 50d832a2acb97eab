using System;
using System.Management;
using DalroTo.Common.Logging;
using System.Data.SqlClient;
using Microsoft.Win32;

namespace DalroTo.VelmeBex.EVTANEX
{
    /// <summary>
    /// WMIMethods: Performs operations on the object 'TPLicenses'
    /// </summary>
    public class WMIMethods
    {
        private DalroTo.Common.Logging.Logger logger = new DalroTo.Common.Logging.Logger("WMIMethods");

        /// <summary>
        /// All WMI methods are located in this namespace on the server
        /// </summary>
        public const string STRPATH = @"\root\dalroto";

        private string m_Server;
        private ManagementPath m_Path;
        private ManagementScope m_Scope;
        private ManagementClass m_Class;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="server">Server</param>
        public WMIMethods(string server)
        {
            m_Server = server;     
            // The server name is put between the leading backslashes and the namespace, so "srv"
            // gives "\\srv\root\dalroto"; an empty name leaves a path with no machine part.
            string strPath = @"\\" + m_Server + STRPATH;               // Path to WMI

            // Create the ManagementPath object
            m_Path = new ManagementPath(strPath);

            // Create the ManagementScope object
            m_Scope = new ManagementScope(m_Path);
        }

        /// <summary>
        /// Get the number of licences for a product
        /// </summary>
        /// <param name="licName">Product, for which numbers of licences are required</param>
        /// <returns>returns a integer with the number of licences (0 if no result, -1 in case of error)</returns>
        public int GetLicCount(string licName)
        {
            int iCount;     // return value

            // A new class object is built on every call and kept in the field, so each call sees
            // the current definition on the server.
            m_Class = new ManagementClass(m_Scope,
                                new ManagementPath("TPLicenses"),
                                new ObjectGetOptions());

            try
            {
                // Setup the method call
                ManagementBaseObject inParams = m_Class.GetMethodParameters("GetLics");
                inParams.SetPropertyValue("strProduct", licName);

                // Do the method call
                ManagementBaseObject outParams = m_Class.InvokeMethod("GetLics", inParams, null);

                // Return the value
                if (null == outParams)
                {
                    return 0;
                }

                // A missing return value is reported as 0, the same as no result, so callers
                // cannot tell an empty answer from zero licences.
                if (null == outParams["returnValue"])
                {
                    return 0;
                }

                iCount = (int)outParams["returnValue"];
            }
            catch (Exception ex)
            {
                logger.Error("EVTANEX: "+ex.ToString());
                // -1 marks any failure, including a return value that is not a boxed int and so
                // fails the cast.
                iCount = -1;
            }

            return iCount;
        }
    }
}

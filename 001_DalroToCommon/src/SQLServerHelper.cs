/*
 * Provides static helpers for SQL Server: turning a SqlCredentials object into a connection
 * string, opening or testing a connection, listing a server's databases and finding servers on the
 * network. GetConnectionString is the one place where credentials become a connection string.
 * CreateSqlConnection and TestConnection both call it, and GetDatabaseNames goes through
 * CreateSqlConnection. Errors these methods catch are logged through the shared static logger and
 * returned to the caller as null, false, an empty string or an empty list. QuerySqlServers sends
 * one UDP datagram and hands each instance's text in the replies to ParseSqlServerInfo, which
 * builds a server or server\instance name.
 */
namespace DalroTo.Common {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using DalroTo.Common.Services;

    /// <summary>
    /// Holds only static members, and all calls share the one static logger.
    /// </summary>
    [Serializable]
    public class SqlServerHelper {

        ///****************************************************************
        ///   Block for Diagnostic Tracing
        ///****************************************************************

        private static BaseLogger logger = new BaseLogger("DalroTo.Common", "SqlServerHelper");

        /// <summary>
        /// Create a Sql Server Connection
        /// </summary>
        /// <param name="sqlCredentials">SQL Server Login Credentials</param>
        /// <returns>An open SQL connection if successfull or null otherwise.</returns>
        public static System.Data.SqlClient.SqlConnection CreateSqlConnection(SqlCredentials sqlCredentials) {
            logger.Trace("CreateSqlConnection...");

            // Null credentials or a missing server name end early with null, before any connection
            // object is created.
            if (sqlCredentials == null) {
                logger.Error("SQL credentials object is null");
                logger.Trace("CreateSqlConnection...finished.");
                return null;
            }

            if (string.IsNullOrEmpty(sqlCredentials.ServerName)) {
                logger.Error("No sql server defined.");
                logger.Trace("CreateSqlConnection...finished.");
                return null;
            }
            
            // An empty result here also covers an authentication mode that is neither Win nor Sql,
            // because GetConnectionString then returns an empty string.
            string connectionString = GetConnectionString(sqlCredentials);
            if (string.IsNullOrEmpty(connectionString)) {
                logger.Error("No connection string defined.");
                logger.Trace("CreateSqlConnection...finished.");
                return null;
            }

            System.Data.SqlClient.SqlConnection connection = new SqlConnection(connectionString);
            
            // On success the open connection goes to the caller, who then owns it and must close
            // and dispose it, as GetDatabaseNames does in its finally block.
            try {
                connection.Open();
                if (connection.State != System.Data.ConnectionState.Open) {
                    logger.Error("Connection is not open. ConnectioState is: {0}", connection.State);
                    return null;
                } else {
                    logger.Info("ConnectioState is: {0}", connection.State);
                    return connection;
                }
            } catch (System.Exception ex) {
                // Any exception from Open, such as an unreachable server or a rejected login, is
                // logged and gives null once the connection is closed and disposed.
                connection.Close();
                connection.Dispose();
                logger.Error(ex);
                return null;
            } finally {
                logger.Trace("CreateSqlConnection...finished.");
            }
        }

        /// <summary>
        /// Create the connection string which will be used by the sql server connection.
        /// </summary>
        /// <param name="sqlCredentials">Sql server credentials.</param>
        /// <returns>The connection string or empty string otherwise.</returns>
        public static string GetConnectionString(SqlCredentials sqlCredentials) {
            logger.Trace("GetConnectionString...");

            // Both early exits return an empty string rather than null, so callers can test the
            // result with string.IsNullOrEmpty alone.
            if (sqlCredentials == null) {
                logger.Error("The parameter 'sqlCredentials' is null.");
                logger.Trace("GetConnectionString...finished.");
                return string.Empty;
            }
            if (string.IsNullOrEmpty(sqlCredentials.ServerName)) {
                logger.Error("The parameter 'sqlCredentials.ServerName' is null or empty..");
                logger.Trace("GetConnectionString...finished.");
                return string.Empty;
            }

            // The builder starts empty and each branch below sets only the keys that apply, so any
            // key left unset, such as Initial Catalog, is left out of the resulting string.
            System.Data.SqlClient.SqlConnectionStringBuilder scb = new System.Data.SqlClient.SqlConnectionStringBuilder();

            // With no database name, Initial Catalog is not set, so the connection opens in the
            // login's default database.
            if (string.IsNullOrEmpty(sqlCredentials.DatabaseName)) {
                if (sqlCredentials.AuthenticationMode.Equals(SqlAuthenticationMode.Win)) {
                    scb.DataSource = sqlCredentials.ServerName;
                    // Windows mode authenticates as the identity of the current process, so Login
                    // and Password are not used and Persist Security Info is turned off.
                    scb.IntegratedSecurity = true;
                    scb.PersistSecurityInfo = false;
                } else if (sqlCredentials.AuthenticationMode.Equals(SqlAuthenticationMode.Sql)) {
                    scb.DataSource = sqlCredentials.ServerName;
                    // An empty Login or Password is not written, which leaves that key out of the
                    // string entirely.
                    if (!string.IsNullOrEmpty(sqlCredentials.Login)) { scb.UserID = sqlCredentials.Login; }
                    if (!string.IsNullOrEmpty(sqlCredentials.Password)) { scb.Password = sqlCredentials.Password; }
                    // With Persist Security Info set to true, the password stays readable in the
                    // ConnectionString property of a connection after it has been opened.
                    scb.PersistSecurityInfo = true;
                } else {
                    // Any other mode leaves the builder empty, so the method returns an empty
                    // string, which every caller here treats as a failure.
                    scb.ConnectionString = string.Empty;
                }
            } else {
                if (sqlCredentials.AuthenticationMode.Equals(SqlAuthenticationMode.Win)) {
                    scb.DataSource = sqlCredentials.ServerName;
                    if (!string.IsNullOrEmpty(sqlCredentials.DatabaseName)) { scb.InitialCatalog = sqlCredentials.DatabaseName; }
                    scb.IntegratedSecurity = true;
                    scb.PersistSecurityInfo = false;
                } else if (sqlCredentials.AuthenticationMode.Equals(SqlAuthenticationMode.Sql)) {
                    scb.PersistSecurityInfo = true;
                    scb.DataSource = sqlCredentials.ServerName;
                    if (!string.IsNullOrEmpty(sqlCredentials.Login)) { scb.UserID = sqlCredentials.Login; }
                    if (!string.IsNullOrEmpty(sqlCredentials.Password)) { scb.Password = sqlCredentials.Password; }
                    if (!string.IsNullOrEmpty(sqlCredentials.DatabaseName)) { scb.InitialCatalog = sqlCredentials.DatabaseName; }
                } else {
                    scb.ConnectionString = string.Empty;
                }
            }
            
            // Reading ConnectionString turns the keys set above into text. For example, server
            // HOST, database Sales and Win mode give a string with Data Source, Initial Catalog
            // and Integrated Security entries.
            try {
                return scb.ConnectionString;
            } catch (System.Exception ex) {
                logger.Error(ex);
                return string.Empty;
            } finally {
                logger.Trace("GetConnectionString...finished.");
            }
        }

        /// <summary>
        /// Test a connection.
        /// </summary>
        /// <param name="credentials">Sql server credentials.</param>
        /// <param name="message">The error message when the connection failed.</param>
        /// <returns>True when connection succeded. False when not.</returns>
        public static bool TestConnection(SqlCredentials credentials, out string message) {
            logger.Trace("TestConnection...");
            // message stays empty unless an exception is caught. So false with an empty message
            // means the credentials could not be turned into a connection string.
            message = string.Empty;

            string scs = GetConnectionString(credentials);
            if (string.IsNullOrEmpty(scs)) {
                message = string.Empty;
                logger.Error("The connection string is empty.");
                logger.Trace("TestConnection...finished.");
                return false;
            }

            System.Data.SqlClient.SqlConnection connection = new SqlConnection(scs);
            // Opening and then closing only checks that the server is reachable and accepts the
            // login; no query is run.
            try {
                logger.Trace("Open connection...");
                connection.Open();
                logger.Trace("Close connection...");
                connection.Close();
                return true;
            } catch (System.InvalidOperationException ioex) {
                message = ioex.Message;
                logger.Error(ioex);
                return false;
            } catch (System.Data.SqlClient.SqlException sqlex) {
                message = sqlex.Message;
                logger.Error(sqlex);
                return false;
            } catch(System.Exception ex) {
                message = ex.Message;
                logger.Error(ex);
                return false;
            } finally {
                // Runs on every path, so the connection is disposed whether Open succeeded or
                // threw.
                logger.Trace("Close connection...");
                connection.Close();
                connection.Dispose();
                logger.Trace("TestConnection...finished.");
            }
        }

        /// <summary>
        /// Get a list of all database names on this server.
        /// </summary>
        /// <param name="credentials">Sql server credentials.</param>
        /// <returns>An list() of db founded on this server.</returns>
        public static List<string> GetDatabaseNames(SqlCredentials credentials) {
            // Every path returns a list and never null; a failure gives an empty list.
            List<string> databaseNames = new List<string>(0);

            logger.Trace("GetDatabaseNames...");

            System.Data.SqlClient.SqlConnection conn = null;

            logger.Trace("create connection...");
            try {
                conn = CreateSqlConnection(credentials);
            } catch (System.Exception ex) {
                if (conn != null) {
                    conn.Close();
                }
                logger.Error(ex.ToString());
                return new List<string>();
            }

            // CreateSqlConnection reports its failures as null, so this check is the usual exit
            // when the server cannot be reached or the credentials are incomplete.
            if (conn == null) {
                logger.Error("The SQL connection is null.");
                logger.Trace("GetDatabaseNames...finished");
                return new List<string>(0);
            }

            try {
                // The Databases schema collection gives one row per database, and the first column
                // is read as its name.
                DataTable dbSchemaTable = conn.GetSchema("Databases");
                foreach (DataRow dbRow in dbSchemaTable.Rows) {
                    if (dbRow[0] != null) {
                        databaseNames.Add(dbRow[0] as string);
                    }
                }
            } catch (System.Exception ex) {
                // Any failure while reading the schema is logged and gives an empty list rather
                // than a partial one.
                logger.Error(ex);
                databaseNames = new List<string>();
            } finally {
                // Close has its own try, so a failure while closing is only logged and neither
                // skips Dispose nor changes the list already built.
                try {
                    logger.Trace("Close connection...");
                    conn.Close();
                } catch (System.Exception ex) {
                    logger.Error(ex);
                } finally {
                    conn.Dispose();
                    logger.Trace("GetDatabaseNames...finished");
                }
 
            }

            return databaseNames;
        }

        /// <summary>
        /// Query available sql servers.
        /// </summary>
        /// <returns>List of SQLServerName strings</returns>
        public static List<string> QuerySqlServers() {
            logger.Trace("QuerySqlServers...");
            
            // A UDP socket with broadcast enabled. It waits up to 3000 ms for the first reply
            // before Receive gives up.
            Socket serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            serverSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            serverSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 3000);

            List<string> result = new List<string>(0);
            try {
                // One datagram holding a single byte goes to UDP port 1434, either at the
                // broadcast address or at the address set in the configuration.
                byte[] sendbuff = new byte[] { 2 };
                // The application setting SqlBrowserAddress names one address to ask instead of the
                // whole subnet.
                string browserAddress = System.Configuration.ConfigurationManager.AppSettings["SqlBrowserAddress"];
                // IPAddress.Parse throws on a malformed setting. That exception is caught below
                // and the method returns an empty list.
                IPEndPoint ipe = new IPEndPoint(string.IsNullOrEmpty(browserAddress) ? IPAddress.Broadcast : IPAddress.Parse(browserAddress), 1434);
                serverSocket.SendTo(sendbuff, ipe);

                // The reply's length field is 16 bits, so the buffer holds the largest reply.
                byte[] buffer = new byte[3 + ushort.MaxValue];
                int rcv;

                // Each Receive takes one reply. The bytes at offsets 1 and 2 are read, in the
                // machine's byte order, as the length of the ASCII text that starts at offset 3;
                // for example, a length of 40 yields the 40 characters after the 3-byte header.
                do {
                    rcv = serverSocket.Receive(buffer);
                    string pkt = Encoding.ASCII.GetString(buffer, 3, BitConverter.ToUInt16(buffer, 1));

                    // parse the server info of each instance of the response; each ends with ";;"
                    foreach (string instanceInfo in pkt.Split(new[] { ";;" }, StringSplitOptions.RemoveEmptyEntries)) {
                        string serverName = ParseSqlServerInfo(instanceInfo);
                        // Repeated replies can give the same name, so a name is only added once,
                        // and blank names are skipped.
                        if (!string.IsNullOrEmpty(serverName) && !result.Contains(serverName)) {
                            result.Add(serverName);
                            logger.Info("Adding server to list: '{0}'.", serverName);
                        }
                    }

                    // After the first reply the timeout drops to 300 ms, so replies are gathered
                    // until 300 ms pass without one. Receive then throws a SocketException, which
                    // ends the loop and is caught below while keeping the names already collected.
                    serverSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 300);
                } while (rcv != 0);

            } catch (System.Net.Sockets.SocketException ex) {
                logger.Error(ex);
            } catch (System.Exception ex) {
                logger.Error(ex);
            } finally {
                // The socket is closed on every path, including the timeout that normally ends the
                // loop.
                serverSocket.Close();
            }
  
            logger.Trace("QuerySqlServers...finished");
            return result;
        }

        /// <summary>
        /// Parse the server info.
        /// </summary>
        /// <param name="input">The server info received from the server.</param>
        /// <returns>The server name, followed by the instance name if there is one.</returns>
        private static string ParseSqlServerInfo(string input) {
            logger.Trace("ParseSqlServerInfo...");
            
            // Empty text gives an empty name, which QuerySqlServers skips.
            if (string.IsNullOrEmpty(input)) {
                logger.Error("The parameter 'input' is null or empty.");
                logger.Trace("ParseSqlServerInfo...finished.");
                return string.Empty;
            }

            string[] arrSplitSemicolon = input.Split(';');

            string serverName = string.Empty;
            string instanceName = string.Empty;

            // The instance's info is read as alternating key;value pairs, so an odd number of fields
            // is treated as malformed and gives an empty name. For example
            // "ServerName;HOST;InstanceName;SQLEXPRESS" splits into 4 fields.
            if ((arrSplitSemicolon.Length % 2) > 0) {
                logger.Info("ServerInfo: {0}", serverName);
                logger.Trace("ParseSqlServerInfo...finished.");
                return serverName;
            }

            // Each even index holds a key and the next index holds its value. Keys other than the
            // two below are skipped.
            for (int i = 0; i < arrSplitSemicolon.Length; i = i + 2) {
                // Keys are matched without regard to case. A later pair with the same key
                // overwrites an earlier one.
                string info = arrSplitSemicolon[i].ToLower();
                switch (info) {
                    case "servername": serverName = arrSplitSemicolon[i + 1]; break;
                    case "instancename": instanceName = arrSplitSemicolon[i + 1]; break;
                    default: continue;
                }
            }

            // An instance named MSSQLSERVER is handled like no instance and gives the bare server
            // name. For example, ServerName HOST with that instance gives HOST, while InstanceName
            // SQLEXPRESS gives HOST\SQLEXPRESS.
            if (string.IsNullOrEmpty(instanceName) || instanceName == "MSSQLSERVER") {
                logger.Info("ServerInfo: {0}", serverName);
                logger.Trace("ParseSqlServerInfo...finished.");
                return serverName;
            } else {
                // An instance name without a server name gives an empty string, which
                // QuerySqlServers leaves out of its list.
                if (!string.IsNullOrEmpty(serverName)) {
                    return string.Format(@"{0}\{1}", serverName, instanceName);
                } else {
                    logger.Info("ServerInfo: {0}", serverName);
                    logger.Trace("ParseSqlServerInfo...finished.");
                    return serverName;
                }
            }
        }
    }
}

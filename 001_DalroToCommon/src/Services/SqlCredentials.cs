using System;

namespace DalroTo.Common.Services
{
    /// <summary>
    /// The server, database and login that SqlServerHelper connects with.
    /// </summary>
    [Serializable]
    public class SqlCredentials
    {
        public string ServerName { get; set; }

        public string DatabaseName { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public SqlAuthenticationMode AuthenticationMode { get; set; }
    }
}

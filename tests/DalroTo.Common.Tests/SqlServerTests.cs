/*
 * Checks SqlServerHelper in two ways: connection strings parsed back with
 * SqlConnectionStringBuilder, and server discovery, database listing and login checks against the
 * SqlServer stub process reading the data StubData copies. Credentials builds SQL-authentication
 * credentials for one named instance, varying only the password and database.
 */
using System.Collections.Generic;
using DalroTo.Common.Services;
using Xunit;

namespace DalroTo.Common.Tests
{
    public class SqlServerTests
    {
        private static SqlCredentials Credentials(string password, string database = null)
        {
            return new SqlCredentials { ServerName = @"127.0.0.1\SQLEXPRESS", Login = "tracker", Password = password, DatabaseName = database, AuthenticationMode = SqlAuthenticationMode.Sql };
        }

        [Fact]
        public void ConnectionStringsFollowTheAuthenticationMode()
        {
            // In Windows mode the string uses integrated security and carries no user ID, even
            // though a login is given.
            var windows = new System.Data.SqlClient.SqlConnectionStringBuilder(SqlServerHelper.GetConnectionString(new SqlCredentials { ServerName = @"srv\inst", Login = "u", AuthenticationMode = SqlAuthenticationMode.Win }));
            Assert.Equal(@"srv\inst", windows.DataSource);
            Assert.True(windows.IntegratedSecurity);
            Assert.Equal(string.Empty, windows.UserID);
            var sql = new System.Data.SqlClient.SqlConnectionStringBuilder(SqlServerHelper.GetConnectionString(new SqlCredentials { ServerName = "srv", DatabaseName = "Tracking", Login = "u", Password = "p", AuthenticationMode = SqlAuthenticationMode.Sql }));
            Assert.Equal("Tracking", sql.InitialCatalog);
            Assert.Equal("u", sql.UserID);
            Assert.Equal("p", sql.Password);
            Assert.False(sql.IntegratedSecurity);
            // Credentials with no server name give an empty string, and null credentials give a
            // null connection.
            Assert.Equal(string.Empty, SqlServerHelper.GetConnectionString(new SqlCredentials { AuthenticationMode = SqlAuthenticationMode.Sql }));
            Assert.Null(SqlServerHelper.CreateSqlConnection(null));
        }

        [Fact]
        public void ServersAndDatabasesAreFoundAndLoginsChecked()
        {
            using (new StubData())
            using (new SqlServerStandIn())
            {
                Assert.Equal(new[] { @"127.0.0.1\SQLEXPRESS", @"127.0.0.1\REPORTING" }, SqlServerHelper.QuerySqlServers());
                Assert.Equal(new List<string> { "master", "tempdb", "Tracking", "Accounting" }, SqlServerHelper.GetDatabaseNames(Credentials("tracker-secret")));

                string message;
                Assert.True(SqlServerHelper.TestConnection(Credentials("tracker-secret", "Tracking"), out message));
                // A wrong password makes TestConnection return false with the login failure in
                // message. GetDatabaseNames then returns an empty list instead of throwing.
                Assert.False(SqlServerHelper.TestConnection(Credentials("wrong"), out message));
                Assert.Contains("Login failed", message);
                Assert.Empty(SqlServerHelper.GetDatabaseNames(Credentials("wrong")));
            }
        }

        [Fact]
        public void NoServerAnswersGivesNoServers()
        {
            // With no StubData and no server process running, discovery returns an empty result.
            Assert.Empty(SqlServerHelper.QuerySqlServers());
        }
    }
}

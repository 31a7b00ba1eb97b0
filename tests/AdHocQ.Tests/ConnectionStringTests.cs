/*
 * Checks the OLE DB connection strings built from a database type, server, catalog, user and
 * password, and the storable string a Connection writes and parses back.
 */
using Xunit;

namespace AdHocQ.Tests
{
    /// <summary>
    /// Page 1 with OLE DB: the providers are Windows components, so only the strings run here.
    /// </summary>
    public class ConnectionStringTests
    {
        [Theory]
        [InlineData("SQL Server", "ann", "Provider=SQLOLEDB;Data Source=srv;Initial Catalog=sales;User Id=ann;Password=pw;")]
        [InlineData("SQL Server", "", "Provider=SQLOLEDB;Data Source=srv;Initial Catalog=sales;Integrated Security=SSPI;")]
        [InlineData("SQL Server Express", "", "Provider=sqloledb;Data Source=srv\\SQLEXPRESS;Initial Catalog=sales;Integrated Security=SSPI;")]
        [InlineData("Oracle", "", "Provider=OraOLEDB.Oracle;Data Source=srv;OSAuthent=1;")]
        public void OleDbConnectionStringFollowsTheDatabaseTypeAndUser(string databaseType, string userName, string expected)
        {
            // An empty user name switches to Windows authentication: Integrated Security=SSPI for
            // the SQL Server types and OSAuthent=1 for Oracle. The Express type also adds
            // \SQLEXPRESS to the data source and uses the lower-case provider name.
            Assert.Equal(expected, OleDBConnectivity.CreateConnectionString(databaseType, "srv", "sales", userName, "pw"));
        }

        [Fact]
        public void StoredOleDbConnectionReadsBackWithoutTheExpressSuffix()
        {
            Connection connection = new Connection();
            connection.ConnectionType = "OLE DB";
            connection.DatabaseType = "SQL Server Express";
            connection.DataSource = "srv";
            connection.Catalog = "sales";
            connection.UserName = "ann";
            connection.Password = "secret";

            string storable = connection.StorableConnectionString();
            ParseConnectionStringResults parsed = Connection.ParseStorableConnectionString(storable);

            // The storable string carries an oledb: prefix and leaves the password out. Parsing it
            // gives back the Express type and the plain data source srv, not srv\SQLEXPRESS.
            Assert.StartsWith("oledb:", storable);
            Assert.DoesNotContain("secret", storable);
            Assert.Equal("OLE DB", parsed.ConnectionType);
            Assert.Equal("SQL Server Express", parsed.DatabaseType);
            Assert.Equal("srv", parsed.DataSource);
            Assert.Equal("sales", parsed.Catalog);
            Assert.Equal("ann", parsed.UserName);
        }
    }
}

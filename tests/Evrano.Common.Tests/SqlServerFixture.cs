/*
 * Starts the server on the port from the connection string when xUnit creates the fixture, and
 * offers a helper that runs one scalar query on a fresh connection.
 */
using System.Data.SqlClient;
using Evrano.Common.Configuration;
using Xunit;

namespace Evrano.Common.Tests
{
  /// <summary>
  /// Starts the SQL Server stand-in once, on the port of the "Default" connection string.
  /// </summary>
  public class SqlServerFixture
  {
    public SqlServerFixture()
    {
      var builder = new SqlConnectionStringBuilder(AppConfigBase.Instance.ConnectionString);
      // DataSource is expected as "host,port", and the part after the comma is the port.
      SqlServerStandIn.Program.Start(int.Parse(builder.DataSource.Split(',')[1]), null);
    }

    public static object Scalar(string sql)
    {
      using (var connection = new SqlConnection(AppConfigBase.Instance.ConnectionString))
      using (SqlCommand command = connection.CreateCommand())
      {
        connection.Open();
        command.CommandText = sql;
        return command.ExecuteScalar();
      }
    }
  }

  /// <summary>
  /// Binds the "Sql" collection name to the fixture so that xUnit creates it once for every class
  /// in that collection.
  /// </summary>
  [CollectionDefinition("Sql")]
  public class SqlCollection : ICollectionFixture<SqlServerFixture>
  {
  }
}

/*
 * Exercises the data-layer helpers against the database named by the configured connection string.
 * DLBase, DataReaderRow and StoredProcHelper run procedures that each test creates,
 * WithDbTransaction commits or rolls back, and FluentSqlCommand reads values by column name. Each
 * test makes its own tables, d6 to d10, and checks results through SqlServerFixture.Scalar.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Evrano.Common.Configuration;
using Evrano.Common.Data;
using Evrano.Common.Extensions;
using Evrano.Common.FluentSql;
using Xunit;

namespace Evrano.Common.Tests
{
  /// <summary>
  /// Tests in one xUnit collection do not run in parallel with each other, so these tests take
  /// turns on the database.
  /// </summary>
  [Collection("Sql")]
  public class DataLayerTest
  {
    private static void Run(string sql)
    {
      SqlServerFixture.Scalar(sql);
    }

    public class AddName : DLBase
    {
      public AddName(string name)
      {
        NewCommand("d6_add");
        Command.Parameters.AddWithValue("@name", name);
      }

      public string ProcName
      {
        get { return SqlString; }
      }

      public SqlConnection Connection
      {
        get { return Command.Connection; }
      }
    }

    public class PersonRow : DataReaderRow
    {
      public PersonRow()
      {
        NewCommand("d7_people");
      }

      public string Name
      {
        get { return Get<string>("name"); }
      }
    }

    public class AddItem : StoredProcHelper
    {
      public new string SqlString = "d8_add";

      public AddItem With(string name)
      {
        Pars.AddWithValue("@name", name);
        // @count sits at parameter index 1, after @name at index 0; the test reads it by name, by
        // index and through the indexer.
        Pars.Add(new SqlParameter("@count", SqlDbType.Int) { Direction = ParameterDirection.Output });
        return this;
      }
    }

    public class CountItems : StoredProcHelper
    {
      public new string SqlString = "d8_count";
    }

    [Fact]
    public void DLBaseRunsItsProcedureOnTheConfiguredConnection()
    {
      Run("CREATE TABLE d6 (name NVARCHAR(20))");
      Run("CREATE PROCEDURE d6_add @name nvarchar(20) AS INSERT INTO d6 VALUES (@name)");

      var dl = new AddName("x");
      SqlConnection connection = dl.Connection;
      Assert.Equal(ConnectionState.Open, connection.State);
      Assert.Equal("d6_add", dl.ProcName);
      // Execute is expected to give 1, the one row the procedure inserts, and after Dispose the
      // same connection object must be Closed.
      Assert.Equal(1, dl.Execute());
      dl.Dispose();

      Assert.Equal(ConnectionState.Closed, connection.State);
      Assert.Equal("x", SqlServerFixture.Scalar("SELECT name FROM d6"));
    }

    [Fact]
    public void DataReaderRowReadsAndEnumeratesAgain()
    {
      Run("CREATE TABLE d7 (id INT, name NVARCHAR(20)); INSERT INTO d7 VALUES (1, 'a'), (2, 'b'), (3, NULL)");
      Run("CREATE PROCEDURE d7_people AS SELECT id, name FROM d7 ORDER BY id; SELECT count(*) AS total FROM d7");

      using (var row = new PersonRow())
      {
        // Two passes check that enumerating the same row object again starts from the first row.
        // The third row's NULL name adds nothing to the text, giving "::3".
        for (int pass = 0; pass < 2; pass++)
        {
          var names = new List<string>();
          foreach (PersonRow person in row)
            names.Add(person.Name + ":" + person["name"] + ":" + person[0]);
          Assert.Equal(new[] { "a:a:1", "b:b:2", "::3" }, names);
        }

        // The procedure's second SELECT is the next result set, whose one row holds the count, 3.
        Assert.True(row.NextResult());
        Assert.True(row.Read());
        Assert.Equal(3, row.Get<int>(0));
        Assert.Equal(3, row["total"]);
        row.Close();
        Assert.True(row.Reader.IsClosed);
      }
    }

    [Fact]
    public void StoredProcHelperRunsAndSharesConnectionAndTransaction()
    {
      Run("CREATE TABLE d8 (name NVARCHAR(20))");
      Run("CREATE PROCEDURE d8_add @name nvarchar(20), @count int OUTPUT AS INSERT INTO d8 VALUES (@name); SET @count = (SELECT count(*) FROM d8)");
      Run("CREATE PROCEDURE d8_count AS SELECT count(*) FROM d8");

      using (AddItem add = new AddItem().With("a"))
      {
        // The first call inserts "a", so one row is affected and @count is 1; the second Execute
        // inserts "a" again and @count becomes 2.
        Assert.Equal(1, add.ExecuteNonQuery());
        Assert.Equal(1, add.Get<int>("@count"));
        Assert.Equal(1, add.Get<int>(1));
        Assert.Equal(1, add["@count"]);
        Assert.Equal("a", add[0]);
        Assert.Equal(1, add.Execute());
        Assert.Equal(2, add["@count"]);
      }

      using (var connection = new SqlConnection(AppConfigBase.Instance.ConnectionString))
      {
        connection.Open();
        SqlTransaction transaction = connection.BeginTransaction();
        SqlCommand command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = "d8_add";
        // The helper wraps a command already bound to the open transaction. CountItems made from
        // it must see the uncommitted "b", so 3 rows, and after Rollback only the two committed
        // rows remain.
        AddItem add = StoredProcHelper.Create<AddItem>(command).With("b");
        add.Execute();
        using (CountItems count = add.Create<CountItems>())
          Assert.Equal(3, count.ExecuteScalar());
        transaction.Rollback();
      }
      Assert.Equal(2, SqlServerFixture.Scalar("SELECT count(*) FROM d8"));
    }

    [Fact]
    public void WithDbTransactionCommitsOrRollsBackOnSqlException()
    {
      Run("CREATE TABLE d9 (name NVARCHAR(20))");
      int count = -1;
      new SqlConnection(AppConfigBase.Instance.ConnectionString).WithDbTransaction(cmd =>
      {
        cmd.CommandText = "INSERT INTO d9 VALUES ('kept'); SET @n = (SELECT count(*) FROM d9)";
        SqlParameter n = cmd.Parameters.Add(new SqlParameter("@n", SqlDbType.Int) { Direction = ParameterDirection.Output });
        cmd.ExecuteNonQuery();
        count = n.Value<int>();
      });
      // The insert runs before RAISERROR fails, so the SqlException must escape and the 'lost' row
      // be rolled back, leaving only 'kept'.
      Assert.Throws<SqlException>(() => new SqlConnection(AppConfigBase.Instance.ConnectionString).WithDbTransaction(cmd =>
      {
        cmd.CommandText = "INSERT INTO d9 VALUES ('lost')";
        cmd.ExecuteNonQuery();
        cmd.CommandText = "RAISERROR('stop', 16, 1)";
        cmd.ExecuteNonQuery();
      }));

      Assert.Equal(1, count);
      Assert.Equal("kept", SqlServerFixture.Scalar("SELECT group_concat(name) FROM d9"));
      // A DBNull parameter value is expected to read as 0 through Value<int>.
      Assert.Equal(0, new SqlParameter("@n", DBNull.Value).Value<int>());
    }

    [Fact]
    public void ReaderValuesByColumnName()
    {
      var born = new DateTime(2020, 1, 2, 3, 4, 5);
      new FluentSqlCommand().WithDefaultConnection().Unsafe()
        .Query("CREATE TABLE d10 (id INT, name NVARCHAR(20), born DATETIME); INSERT INTO d10 VALUES (7, 'seven', @born)")
        .AddParam("@born", born).ExecNonQuery();

      string read = null;
      new FluentSqlCommand().WithDefaultConnection().Unsafe().Query("SELECT * FROM d10")
        .ExecReader(r => read = r.GetInt32("id") + " " + r.GetString("name") + " " + r.GetDateTime("born").ToString("s"));
      // born has no fraction of a second, so the "s" format, which drops fractions, compares the
      // stored DATETIME exactly.
      Assert.Equal("7 seven 2020-01-02T03:04:05", read);
    }
  }
}

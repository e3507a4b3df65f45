/*
 * Tests FluentSqlCommand against the SQL server started by SqlServerFixture. Commands are built
 * through a fluent chain of connection, query or procedure, parameters and options, and they end
 * in an Exec call. The tests check parameter binding, reader callbacks across several result sets,
 * output and return values, when the command disposes its connection, failure handling, and what
 * is logged. The "Sql" collection shares one server, and each test creates its own differently
 * named table or procedure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Evrano.Common.Configuration;
using Evrano.Common.FluentSql;
using Evrano.Common.Data;
using Evrano.Common.Logging;
using Xunit;

namespace Evrano.Common.Tests
{
  /// <summary>
  /// Classes in the same xUnit collection share the SqlServerFixture instance and never run in
  /// parallel with each other.
  /// </summary>
  [Collection("Sql")]
  public class FluentSqlCommandTest
  {
    private static FluentSqlCommand Sql(string query)
    {
      return new FluentSqlCommand().WithDefaultConnection().Query(query);
    }

    /// <summary>
    /// Reads column "n" of the current row through Get&lt;int&gt;, for the typed ExecReader
    /// overload.
    /// </summary>
    public class NumberRow : DataReaderRow
    {
      public int Number
      {
        get { return Get<int>("n"); }
      }
    }

    [Fact]
    public void TextQueryTakesParametersAndNulls()
    {
      Sql("CREATE TABLE f1 (id INT, name NVARCHAR(20), note NVARCHAR(20))").ExecNonQuery();

      // Mixes the AddParam overloads: inferred type, explicit SqlDbType, explicit size, generic
      // null, boxed object, and one that hands back the created SqlParameter.
      int inserted = Sql("INSERT INTO f1 VALUES (@id, @name, @note); INSERT INTO f1 VALUES (@id2, @name2, @note2)")
        .AddParam("@id", 1)
        .AddParam("@name", "one", SqlDbType.NVarChar)
        .AddParam<string>("@note", null)
        .AddParam("@id2", (object)2)
        .AddParam("@name2", "two", SqlDbType.NVarChar, 20)
        .AddParam("@note2", null, out SqlParameter note)
        .ExecNonQuery();

      // ExecNonQuery returns rows affected summed over both INSERT statements, 1 + 1.
      Assert.Equal(2, inserted);
      // A null value is bound as DBNull.Value.
      Assert.Equal(DBNull.Value, note.Value);
      Assert.Equal(2, Sql("SELECT count(*) FROM f1 WHERE note IS NULL").ExecScalar());
      Assert.Equal("two", Sql("SELECT name FROM f1 WHERE id = @id").AddParam("@id", 2).ExecScalar());
    }

    [Fact]
    public void ReadersGoThroughRowsAndResultSets()
    {
      const string twoResults = "SELECT 1 AS n UNION ALL SELECT 2 UNION ALL SELECT 3 ORDER BY 1; SELECT 10 AS n";
      var plain = new List<int>();
      Sql(twoResults).ExecReader(r => plain.Add(r.GetInt32(0)));
      Assert.Equal(new[] { 1, 2, 3, 10 }, plain);

      var stopped = new List<int>();
      // Returning false ends the current result set but not the next one. Row 1 returns true, row
      // 2 returns false so row 3 is skipped, and the second set still yields 10.
      Sql(twoResults).ExecReader(r =>
      {
        stopped.Add(r.GetInt32(0));
        return r.GetInt32(0) < 2;
      });
      Assert.Equal(new[] { 1, 2, 10 }, stopped);

      var multi = new List<string>();
      // The result-set index starts at 0.
      Sql(twoResults).ExecReader((r, resultNo) => multi.Add(resultNo + ":" + r.GetInt32(0)));
      Assert.Equal(new[] { "0:1", "0:2", "0:3", "1:10" }, multi);

      var typed = new List<int>();
      // The typed overload reads only the first result set, so 10 is absent.
      Sql(twoResults).ExecReader<NumberRow>(row => typed.Add(row.Number));
      Assert.Equal(new[] { 1, 2, 3 }, typed);

      FluentSqlCommand command = Sql(twoResults);
      using (IDataReader reader = command.ExecReader())
      {
        Assert.True(reader.Read());
        Assert.Equal(1, reader.GetInt32(0));
      }
      command.Command.Connection.Dispose();

      // FillDataSet makes one table per result set.
      DataSet dataSet = Sql(twoResults).FillDataSet();
      Assert.Equal(2, dataSet.Tables.Count);
      Assert.Equal(3, dataSet.Tables[0].Rows.Count);
      Assert.Equal(10, dataSet.Tables[1].Rows[0]["n"]);
    }

    [Fact]
    public void StoredProcedureGivesOutputsAndReturnValue()
    {
      Sql("CREATE PROCEDURE f3 @in int, @out int OUTPUT, @io nvarchar(20) OUTPUT AS SET @out = @in * 2; SET @io = @io || '!'; RETURN @in + 1")
        .ExecNonQuery();

      // Proc runs "f3" as a stored procedure, and WithReturnValue adds the parameter that Returns
      // and Result<T> read.
      FluentSqlCommand command = new FluentSqlCommand().WithDefaultConnection().Proc("f3")
        .AddParam("@in", 20)
        .AddOutParam("@out", SqlDbType.Int)
        .AddInOutParam("@io", "hi")
        .WithReturnValue();
      command.ExecNonQuery();

      Assert.Equal(ExecStatus.Success, command.Status);
      Assert.Equal(40, command.GetParamValue("@out"));
      Assert.Equal("hi!", command.GetParamValue("@io"));
      // The procedure returns 20 + 1 = 21, and @out holds 20 * 2 = 40.
      Assert.Equal(21, command.Returns.Value);
      Assert.Equal(21, command.Result<int>());
      // Asking for a parameter that was never added throws InvalidOperationException.
      Assert.Throws<InvalidOperationException>(() => command.GetParamValue("@missing"));
    }

    [Fact]
    public void ReturnValueWithoutWithReturnValueThrows()
    {
      FluentSqlCommand command = Sql("SELECT 1");
      command.ExecScalar();
      // Without WithReturnValue, both Returns and Result<T> throw.
      Assert.Throws<InvalidOperationException>(() => command.Returns);
      Assert.Throws<InvalidOperationException>(() => command.Result<int>());
    }

    [Fact]
    public void ConnectionIsDisposedAfterExecUnlessLeftOpened()
    {
      string connectionString = AppConfigBase.Instance.ConnectionString;
      var owned = new SqlConnection(connectionString);
      Assert.Equal(1, new FluentSqlCommand().WithConnection(owned).Query("SELECT 1").ExecScalar());
      Assert.Equal(ConnectionState.Closed, owned.State);
      // The empty ConnectionString shows the command disposed the connection it was given, not
      // merely closed it.
      Assert.Equal(string.Empty, owned.ConnectionString);

      using (var kept = new SqlConnection(connectionString))
      {
        // Passing true leaves the connection open after execution, and the using block disposes
        // it.
        Assert.Equal(2, new FluentSqlCommand().WithConnection(kept, true).Query("SELECT 2").ExecScalar());
        Assert.Equal(ConnectionState.Open, kept.State);
      }

      Assert.Equal(3, new FluentSqlCommand().WithConnection(() => new SqlConnection(connectionString)).Query("SELECT 3").ExecScalar());
      Assert.Equal(4, new FluentSqlCommand().WithConnection(connectionString).Query("SELECT 4").ExecScalar());
    }

    [Fact]
    public void FailureIsRecordedAndSwallowedUnlessUnsafe()
    {
      FluentSqlCommand failed = null;
      // By default a failing command returns null. It records Status and Error, calls the OnFail
      // callback with itself, and logs the command text.
      FluentSqlCommand command = Sql("SELECT * FROM no_such_table").OnFail(c => failed = c);
      Assert.Null(command.ExecScalar());
      Assert.Equal(ExecStatus.Failed, command.Status);
      Assert.IsType<SqlException>(command.Error);
      Assert.Same(command, failed);
      Assert.True(Logged.Contains("Failed to execute command SELECT * FROM no_such_table"));

      // Unsafe makes the SqlException propagate. RAISERROR with severity 16 is an error returned
      // to the client.
      Assert.Throws<SqlException>(() => Sql("RAISERROR('refused', 16, 1)").Unsafe().ExecNonQuery());
    }

    [Fact]
    public void ServerMessagesParametersAndTimesAreLogged()
    {
      // Options combine: PRINT output is logged as SQL-MSG at INFO, parameters at DEBUG, and
      // elapsed time at INFO, all under the logger named "f5log".
      Sql("PRINT 'message one'").AddParam("@p", "value one").WithLoggingParams().WithTimeMeasure().WithLogger("f5log").ExecNonQuery();
      Assert.True(Logged.Contains("f5log INFO SQL-MSG:: message one"));
      Assert.True(Logged.Contains("f5log DEBUG Parameters:\n\t@p: value one\n"));
      Assert.True(Logged.Contains("f5log INFO SQL Measure time of PRINT 'message one'"));

      // NoLogInfoMessages drops SQL-MSG lines, while the executed command text is still logged at
      // INFO.
      Sql("PRINT 'message two'").NoLogInfoMessages().WithLogger(Log.For("f5log")).ExecNonQuery();
      Assert.True(Logged.Contains("f5log INFO Execute SQL command PRINT 'message two'"));
      Assert.False(Logged.Contains("SQL-MSG:: message two"));
    }
  }
}

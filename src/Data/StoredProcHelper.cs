/*
 * Wraps one stored-procedure call. The subclass's public SqlString field names the procedure,
 * parameters go into Pars, and results come back through the indexers or Get<T>, which turn DBNull
 * into null or the type's default. Create<T>() builds a second helper whose command shares this
 * helper's connection and transaction, and the static Create<T> wraps a command that already
 * exists. ExecuteNonQuery logs how long the call took through a TimeMeasure.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Evrano.Common.Extensions;
using System.Reflection;

namespace Evrano.Common.Data
{
  public class StoredProcHelper : DLBase
  {
    /// <summary>
    /// cmd is the command that the public methods run. The constructor sets it equal to the base
    /// Command, but Create replaces only cmd and leaves Command as the constructor made it.
    /// </summary>
    private SqlCommand cmd;
    protected SqlParameterCollection Pars;

    /// <summary>
    /// Makes the stored-procedure command on the connection that the base constructor opened; its
    /// name is the public field SqlString of the subclass, as Create&lt;T&gt;() reads it.
    /// </summary>
    protected StoredProcHelper()
    {
      NewCommand((string)GetType().GetField("SqlString").GetValue(this));
      cmd = Command;
      Pars = cmd.Parameters;
    }

    public object this[int index]
    {
      get
      {
        IDataParameter par = Pars[index];
        // A DBNull parameter value is returned as null.
        return par.Value != DBNull.Value ? par.Value : null;
      }
    }

    public object this[string name]
    {
      get
      {
        IDataParameter par = Pars[name];
        return par.Value != DBNull.Value ? par.Value : null;
      }
    }

    public static T Create<T>(SqlCommand command) where T : StoredProcHelper, new()
    {
      command.CommandType = CommandType.StoredProcedure;
      return new T { cmd = command, Pars = command.Parameters };
    }

    public T Create<T>() where T : StoredProcHelper, new()
    {
      var execCmd = cmd.Connection.CreateCommand();
      // new T runs the constructors before the initializer does, so the new object still opens its
      // own connection and command. cmd and Pars are then pointed at the command on this helper's
      // connection.
      var result = new T { cmd = execCmd, Pars = execCmd.Parameters };

      execCmd.CommandType = CommandType.StoredProcedure;
      // The procedure name is read from T's public SqlString field. If T lacks that field,
      // GetField returns null and this line throws.
      execCmd.CommandText = (string)typeof(T).GetField("SqlString").GetValue(result);
      // Sharing the transaction runs the chained call inside the caller's transaction.
      execCmd.Transaction = cmd.Transaction;

      return result;
    }

    public object ExecuteScalar()
    {
      return cmd.ExecuteScalar();
    }

    public object ExecuteNonQuery()
    {
      MethodBase method = MethodBase.GetCurrentMethod();
      object result;
      // The TimeMeasure is disposed after the call and logs the elapsed time with the procedure
      // name.
      using (method.NewTimeMeasure(cmd.CommandText))
        result = cmd.ExecuteNonQuery();
      return result;
    }

    public T Get<T>(string name)
    {
      var par = Pars[name];
      // For value types the cast is an unboxing, so T must match the stored type exactly. For
      // example, an int value read as long throws InvalidCastException.
      return par.Value != DBNull.Value ? (T)par.Value : default(T);
    }

    public T Get<T>(int i)
    {
      var par = Pars[i];
      return par.Value != DBNull.Value ? (T)par.Value : default(T);
    }

    /// <summary>
    /// This method hides DLBase.Execute, so a caller holding a DLBase reference gets the base
    /// version, which runs Command rather than cmd.
    /// </summary>
    public new object Execute()
    {
      return ExecuteNonQuery();
    }
  }
}

/*
 * Gives each data-access object its own open SQL Server connection, built from the configured
 * connection string, and one current command on it. A subclass calls NewCommand to set up a
 * stored-procedure command, fills it, then runs it through Execute. Dispose releases the command
 * first and the connection after.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Evrano.Common.Configuration;


namespace Evrano.Common.Data
{
  public class DLBase : IDisposable, IExecutable
  {
    private SqlConnection connection;
    protected SqlCommand Command;

    protected virtual string SqlString
    {
      get
      {
        return Command.CommandText;
      }
      set
      {
        Command.CommandText = value;
      }
    }

    protected DLBase()
    {
      // The connection opens during construction and stays open until Dispose, so any failure to
      // open throws out of the constructor.
      connection = new SqlConnection(AppConfigBase.Instance.ConnectionString);
      connection.Open();
    }

    #region IDisposable Members

    public virtual void Dispose()
    {
      if (Command != null)
      {
        Command.Dispose();
        Command = null;
      }

      if (connection != null)
      {
        connection.Close();
        connection.Dispose();
        connection = null;
      }
    }

    #endregion

    #region " Object Methods"

    private SqlCommand CreateCommand(string commandText, CommandType commandType, int commandTimeout)
    {
      // Overwrites the shared Command field, so any command made before is no longer referenced
      // here and is not disposed by Dispose.
      Command = connection.CreateCommand();
      Command.CommandTimeout = commandTimeout;
      Command.CommandType = commandType;
      Command.CommandText = commandText;

      return Command;
    }

    private SqlCommand CreateStoredProcedureCommand(string commandText)
    {
      // Every command made through NewCommand is a stored-procedure call with a 900-second
      // timeout.
      return CreateCommand(commandText, CommandType.StoredProcedure, 900);
    }

    protected void NewCommand(string commandText)
    {
      Command = CreateStoredProcedureCommand(commandText);
    }

    #endregion

    #region Execute

    /// <summary>
    /// Должен быть переопределен в потомках
    /// </summary>
    public virtual object Execute()
    {
      // Returns the affected-row count of the base Command, boxed as object.
      return Command.ExecuteNonQuery();
    }

    #endregion
  }
}

using System;
using System.Data.SqlClient;


namespace Evrano.Common.Data
{
  public static class StoredProchelperEx
  {
    public static T Value<T>(this SqlParameter param)
    {
      return param.Value != DBNull.Value ? (T)param.Value : default(T);
    }

    public delegate void SaveCallbackMethod(SqlCommand cmd);

    /// <summary>
    /// Owns the connection: it opens it here and disposes it on exit, so it cannot be reused
    /// afterwards.
    /// </summary>
    public static void WithDbTransaction(this SqlConnection cnn, SaveCallbackMethod doSave)
    {
      using (cnn)
      {
        cnn.Open();
        var transaction = cnn.BeginTransaction();
        try
        {
          using (var cmd = cnn.CreateCommand())
          {
            cmd.Transaction = transaction;
            doSave(cmd);
            transaction.Commit();
          }
        }
        catch (SqlException)
        {
          // Only SQL errors cause a rollback, then they reach the caller; other exceptions leave
          // the transaction to be ended when the connection is disposed.
          transaction.Rollback();
          throw;
        }
      }
    }
  }
}

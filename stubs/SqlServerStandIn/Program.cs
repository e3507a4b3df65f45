// Stand-in for SQL Server: a small TDS server over SQLite, enough for System.Data.SqlClient and the
// library's calls. It is not SQL Server: the SQL it runs is SQLite's, plus the few T-SQL forms that
// Session handles itself.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
  public static class Program
  {
    /// <summary>
    /// Usage: --port PORT [--db FILE]
    /// </summary>
    public static int Main(string[] args)
    {
      int port = 0;
      string dbFile = null;
      for (int i = 0; i + 1 < args.Length; i += 2)
      {
        if (args[i] == "--port") port = int.Parse(args[i + 1]);
        else if (args[i] == "--db") dbFile = args[i + 1];
      }
      if (port == 0)
      {
        Console.Error.WriteLine("usage: SqlServerStandIn --port PORT [--db FILE]");
        return 2;
      }
      Start(port, dbFile);
      Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
      Thread.Sleep(Timeout.Infinite);
      return 0;
    }

    /// <summary>
    /// Listens on 127.0.0.1 at the port and serves each client connection on its own thread, with its
    /// own SQLite connection to the file (a new file in the temp folder when it is null).
    /// </summary>
    public static void Start(int port, string dbFile)
    {
      dbFile = dbFile ?? Path.Combine(Path.GetTempPath(), "sqlserver-standin-" + Guid.NewGuid().ToString("N") + ".db");
      string connectionString = new SqliteConnectionStringBuilder { DataSource = dbFile }.ToString();
      using (var db = new SqliteConnection(connectionString))
      {
        db.Open();
        // Readers and one writer at a time can then work side by side.
        using (SqliteCommand command = db.CreateCommand())
        {
          command.CommandText = "PRAGMA journal_mode=WAL";
          command.ExecuteNonQuery();
        }
      }

      var listener = new TcpListener(IPAddress.Loopback, port);
      listener.Start();
      var acceptor = new Thread(() =>
      {
        while (true)
        {
          TcpClient client = listener.AcceptTcpClient();
          new Thread(() => new Session(client, connectionString).Run()) { IsBackground = true }.Start();
        }
      });
      acceptor.IsBackground = true;
      acceptor.Start();
    }
  }
}

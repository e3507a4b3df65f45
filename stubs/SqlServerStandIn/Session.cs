// Stand-in for SQL Server (see Program): one client connection, the TDS messages it sends and the SQL
// they carry. The SQL goes to SQLite; CREATE PROCEDURE, SET @v, PRINT, RAISERROR and RETURN are handled
// here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlServerStandIn
{
  internal class Session
  {
    private const int PacketSize = 4096;
    private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
    private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    private static readonly DateTime DateBase = new DateTime(1900, 1, 1);
    private static readonly Regex CreateProc = new Regex(@"^CREATE\s+PROC(?:EDURE)?\s+([\w.\[\]]+).*?\bAS\b(.*)$", Options);
    private static readonly Regex Set = new Regex(@"^SET\s+(@\w+)\s*=(.*)$", Options);
    private static readonly Regex Print = new Regex(@"^PRINT\b(.*)$", Options);
    private static readonly Regex RaisError = new Regex(@"^RAISERROR\s*\((.*),\s*(\d+)\s*,\s*(\d+)\s*\)$", Options);
    private static readonly Regex Return = new Regex(@"^RETURN\b(.*)$", Options);
    private static readonly Regex Changes = new Regex(@"^(INSERT|UPDATE|DELETE|REPLACE)\b", Options);

    /// <summary>
    /// Procedure bodies by name, shared by every connection.
    /// </summary>
    private static readonly ConcurrentDictionary<string, string> procedures =
      new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    private readonly TcpClient client;
    private readonly NetworkStream stream;
    private readonly SqliteConnection db;
    private BinaryWriter output;
    private byte packetId;
    private long transactionId;
    private int returnStatus;

    public Session(TcpClient client, string connectionString)
    {
      this.client = client;
      stream = client.GetStream();
      db = new SqliteConnection(connectionString);
    }

    public void Run()
    {
      using (client)
      using (db)
      {
        try
        {
          db.Open();
          while (true)
          {
            byte type;
            byte[] message = ReadMessage(out type);
            var input = new BinaryReader(new MemoryStream(message));
            output = new BinaryWriter(new MemoryStream());
            switch (type)
            {
              case 0x12:
                // Pre-login: version 15.0.2000, no encryption at all, no MARS.
                output.Write(new byte[] { 0, 0, 26, 0, 6, 1, 0, 32, 0, 1, 2, 0, 33, 0, 1, 3, 0, 34, 0, 0, 4, 0, 34, 0, 1, 0xFF,
                  0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02, 0x00, 0x00 });
                break;
              case 0x10:
                Login();
                break;
              case 0x01:
                SkipHeaders(input);
                string sql = Encoding.Unicode.GetString(input.ReadBytes(message.Length));
                Done(0xFD, RunBatch(sql, new Dictionary<string, object>(), 0xFD) ? 0 : 0x02, 0, 0);
                break;
              case 0x03:
                SkipHeaders(input);
                RunRpc(input);
                break;
              case 0x0E:
                SkipHeaders(input);
                RunTransaction(input.ReadUInt16());
                break;
              case 0x06:
                Done(0xFD, 0x20, 0, 0);
                break;
            }
            Send(((MemoryStream)output.BaseStream).ToArray());
          }
        }
        catch (IOException)
        {
          // The client went away.
        }
      }
    }

    /// <summary>
    /// The login message is not read at all, so any user and password are accepted, unlike SQL
    /// Server, which checks them and fails the login otherwise.
    /// </summary>
    private void Login()
    {
      Token(0xE3, w => { w.Write((byte)1); BVarchar(w, "master"); BVarchar(w, "master"); });
      Token(0xE3, w => { w.Write((byte)7); w.Write((byte)Collation.Length); w.Write(Collation); w.Write((byte)0); });
      Token(0xAD, w => { w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 }); BVarchar(w, "SQL Server stand-in"); w.Write(new byte[] { 15, 0, 0, 0 }); });
      Token(0xE3, w => { w.Write((byte)4); BVarchar(w, PacketSize.ToString()); BVarchar(w, PacketSize.ToString()); });
      Done(0xFD, 0, 0, 0);
    }

    /// <summary>
    /// A stored procedure by name, or sp_executesql (by id) for a text command with parameters.
    /// </summary>
    private void RunRpc(BinaryReader input)
    {
      ushort nameLength = input.ReadUInt16();
      string name = nameLength == 0xFFFF ? null : Encoding.Unicode.GetString(input.ReadBytes(nameLength * 2));
      input.ReadBytes(nameLength == 0xFFFF ? 4 : 2);
      var parameters = new List<Parameter>();
      while (input.BaseStream.Position < input.BaseStream.Length)
      {
        var parameter = new Parameter { Name = BVarchar(input), Output = (input.ReadByte() & 0x01) != 0, Type = ReadTypeInfo(input) };
        parameter.Value = ReadValue(input, parameter.Type);
        parameters.Add(parameter);
      }

      string body;
      if (name == null)
      {
        // sp_executesql: the statement, the declarations, then the named parameters.
        body = (string)parameters[0].Value;
        parameters.RemoveRange(0, 2);
      }
      else if (!procedures.TryGetValue(ProcName(name), out body))
      {
        Message(0xAA, 2812, 16, "Could not find stored procedure '" + name + "'.");
        Done(0xFE, 0x02, 0, 0);
        return;
      }

      var variables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
      foreach (Parameter parameter in parameters)
        variables[parameter.Name] = parameter.Value;
      returnStatus = 0;
      if (!RunBatch(body, variables, 0xFF))
      {
        Done(0xFE, 0x02, 0, 0);
        return;
      }

      output.Write((byte)0x79);
      output.Write(returnStatus);
      for (int i = 0; i < parameters.Count; i++)
      {
        if (!parameters[i].Output) continue;
        output.Write((byte)0xAC);
        output.Write((ushort)i);
        BVarchar(output, parameters[i].Name);
        output.Write((byte)0x01);
        output.Write(0u);
        output.Write((ushort)0);
        WriteTypeInfo(parameters[i].Type);
        WriteValue(parameters[i].Type, variables[parameters[i].Name]);
      }
      Done(0xFE, 0, 0, 0);
    }

    /// <summary>
    /// Runs the statements one by one; false when one failed, after its ERROR was written.
    /// </summary>
    private bool RunBatch(string sql, Dictionary<string, object> variables, byte doneToken)
    {
      int position = 0;
      while (position < sql.Length)
      {
        Match match = CreateProc.Match(sql.Substring(position).Trim());
        if (match.Success)
        {
          procedures[ProcName(match.Groups[1].Value)] = match.Groups[2].Value;
          return true;
        }
        // Statements are split only at semicolons outside single quotes, so two statements with no
        // semicolon between them reach SQLite as one, unlike SQL Server, which needs no separator.
        string statement = NextStatement(sql, ref position);
        if (statement.Length == 0) continue;
        try
        {
          if ((match = Set.Match(statement)).Success)
            variables[match.Groups[1].Value] = Evaluate(match.Groups[2].Value, variables);
          else if ((match = Print.Match(statement)).Success)
            Message(0xAB, 0, 0, Text(Evaluate(match.Groups[1].Value, variables)));
          else if ((match = RaisError.Match(statement)).Success)
          {
            int severity = int.Parse(match.Groups[2].Value);
            Message(severity > 10 ? (byte)0xAA : (byte)0xAB, 50000, severity, Text(Evaluate(match.Groups[1].Value, variables)));
            // Severity above 10 ends the batch here, whereas SQL Server reports the error and goes
            // on with the next statement.
            if (severity > 10) return false;
          }
          else if ((match = Return.Match(statement)).Success)
          {
            if (match.Groups[1].Value.Trim().Length > 0)
              returnStatus = Convert.ToInt32(Evaluate(match.Groups[1].Value, variables), Invariant);
            return true;
          }
          else
            Execute(statement, variables, doneToken);
        }
        catch (SqliteException e)
        {
          // Every SQLite failure goes out as error 50000 with severity 16 and SQLite's own
          // message, not the number and text SQL Server would give for the same fault.
          Message(0xAA, 50000, 16, e.Message);
          return false;
        }
      }
      return true;
    }

    private static string NextStatement(string sql, ref int position)
    {
      int start = position;
      bool quoted = false;
      for (; position < sql.Length && (quoted || sql[position] != ';'); position++)
      {
        if (sql[position] == '\'') quoted = !quoted;
      }
      string statement = sql.Substring(start, position - start).Trim();
      position++;
      return statement;
    }

    private SqliteCommand Command(string sql, Dictionary<string, object> variables)
    {
      SqliteCommand command = db.CreateCommand();
      command.CommandText = sql;
      foreach (KeyValuePair<string, object> variable in variables)
        command.Parameters.AddWithValue(variable.Key, variable.Value);
      return command;
    }

    private object Evaluate(string expression, Dictionary<string, object> variables)
    {
      using (SqliteCommand command = Command("SELECT " + expression, variables))
        return command.ExecuteScalar();
    }

    /// <summary>
    /// One statement: its result set, or its changed-row count when it has no columns.
    /// </summary>
    private void Execute(string statement, Dictionary<string, object> variables, byte doneToken)
    {
      using (SqliteCommand command = Command(statement, variables))
      using (SqliteDataReader reader = command.ExecuteReader())
      {
        if (reader.FieldCount == 0)
        {
          bool counted = Changes.IsMatch(statement);
          Done(doneToken, counted ? 0x11 : 0x01, counted ? 0xC3 : 0, counted ? reader.RecordsAffected : 0);
          return;
        }

        var rows = new List<object[]>();
        while (reader.Read())
        {
          var row = new object[reader.FieldCount];
          reader.GetValues(row);
          rows.Add(row);
        }

        sqlite3_stmt prepared;
        raw.sqlite3_prepare_v2(db.Handle, statement, out prepared);
        output.Write((byte)0x81);
        output.Write((ushort)reader.FieldCount);
        var types = new TypeInfo[reader.FieldCount];
        using (prepared)
        {
          for (int i = 0; i < types.Length; i++)
          {
            types[i] = ColumnType(raw.sqlite3_column_decltype(prepared, i).utf8_to_string(), rows.Select(row => row[i]).ToList());
            output.Write(0u);
            output.Write((ushort)0x0001);
            WriteTypeInfo(types[i]);
            BVarchar(output, reader.GetName(i));
          }
        }
        foreach (object[] row in rows)
        {
          output.Write((byte)0xD1);
          for (int i = 0; i < types.Length; i++)
            WriteValue(types[i], row[i]);
        }
        Done(doneToken, 0x11, 0xC1, rows.Count);
      }
    }

    /// <summary>
    /// From the declared type where there is one, else from the values.
    /// </summary>
    private static TypeInfo ColumnType(string declared, List<object> values)
    {
      string type = (declared ?? string.Empty).ToUpperInvariant();
      if (type.Contains("BIGINT")) return new TypeInfo(0x26, 8);
      if (type.Contains("INT")) return new TypeInfo(0x26, 4);
      if (type.Contains("BIT")) return new TypeInfo(0x68, 1);
      if (type.Contains("REAL") || type.Contains("FLOA") || type.Contains("DOUB")) return new TypeInfo(0x6D, 8);
      if (type.Contains("DATE")) return new TypeInfo(0x6F, 8);
      // Character and binary columns are reported as 8000-byte nvarchar or varbinary whatever
      // their declared length. A column whose declared type matches none of these and that
      // returned no string, binary or double values comes back as int, unlike SQL Server, which
      // reports each column's declared type.
      if (type.Contains("CHAR") || type.Contains("TEXT")) return new TypeInfo(0xE7, 8000);
      if (type.Contains("BLOB") || type.Contains("BINARY")) return new TypeInfo(0xA5, 8000);
      if (values.Any(v => v is string)) return new TypeInfo(0xE7, 8000);
      if (values.Any(v => v is byte[])) return new TypeInfo(0xA5, 8000);
      if (values.Any(v => v is double)) return new TypeInfo(0x6D, 8);
      if (values.Any(v => v is long && ((long)v < int.MinValue || (long)v > int.MaxValue))) return new TypeInfo(0x26, 8);
      return new TypeInfo(0x26, 4);
    }

    private void RunTransaction(ushort request)
    {
      try
      {
        // Request 5 begins and 7 commits, and any other request, a savepoint included, rolls back,
        // unlike SQL Server.
        using (SqliteCommand command = Command(request == 5 ? "BEGIN" : request == 7 ? "COMMIT" : "ROLLBACK", new Dictionary<string, object>()))
          command.ExecuteNonQuery();
      }
      catch (SqliteException e)
      {
        Message(0xAA, 50000, 16, e.Message);
        Done(0xFD, 0x02, 0, 0);
        return;
      }
      byte[] id = BitConverter.GetBytes(request == 5 ? ++transactionId : transactionId);
      Token(0xE3, w =>
      {
        w.Write((byte)(request == 5 ? 8 : request == 7 ? 9 : 10));
        if (request == 5)
        {
          w.Write((byte)id.Length);
          w.Write(id);
          w.Write((byte)0);
        }
        else
        {
          w.Write((byte)0);
          w.Write((byte)id.Length);
          w.Write(id);
        }
      });
      Done(0xFD, 0, 0, 0);
    }

    private static string ProcName(string name)
    {
      name = name.Replace("[", string.Empty).Replace("]", string.Empty);
      return name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase) ? name.Substring(4) : name;
    }

    #region // TDS

    private static bool IsLong(byte type)
    {
      return HasCollation(type) || type == 0xA5 || type == 0xAD;
    }

    private static bool HasCollation(byte type)
    {
      return type == 0xE7 || type == 0xEF || type == 0xA7 || type == 0xAF;
    }

    private static TypeInfo ReadTypeInfo(BinaryReader input)
    {
      var type = new TypeInfo(input.ReadByte(), 0);
      if (type.Type == 0x6A || type.Type == 0x6C)
      {
        type.MaxLength = input.ReadByte();
        type.Precision = input.ReadByte();
        type.Scale = input.ReadByte();
      }
      else if (IsLong(type.Type))
      {
        type.MaxLength = input.ReadUInt16();
        if (HasCollation(type.Type)) input.ReadBytes(Collation.Length);
      }
      else
        type.MaxLength = input.ReadByte();
      return type;
    }

    private void WriteTypeInfo(TypeInfo type)
    {
      output.Write(type.Type);
      if (type.Type == 0x6A || type.Type == 0x6C)
      {
        output.Write((byte)type.MaxLength);
        output.Write(type.Precision);
        output.Write(type.Scale);
      }
      else if (IsLong(type.Type))
      {
        output.Write((ushort)type.MaxLength);
        if (HasCollation(type.Type)) output.Write(Collation);
      }
      else
        output.Write((byte)type.MaxLength);
    }

    /// <summary>
    /// A parameter's value as SQLite takes it: integers, doubles, text (dates as yyyy-MM-dd HH:mm:ss.fff),
    /// blobs or DBNull.
    /// </summary>
    private static object ReadValue(BinaryReader input, TypeInfo type)
    {
      int length = IsLong(type.Type) ? input.ReadUInt16() : input.ReadByte();
      if (length == 0xFFFF || (length == 0 && !IsLong(type.Type))) return DBNull.Value;
      byte[] data = input.ReadBytes(length);
      switch (type.Type)
      {
        case 0x26:
        case 0x68:
          return length == 1 ? data[0] : length == 2 ? BitConverter.ToInt16(data) : length == 4 ? BitConverter.ToInt32(data) : BitConverter.ToInt64(data);
        case 0x6D:
          return length == 4 ? BitConverter.ToSingle(data) : BitConverter.ToDouble(data);
        case 0x6F:
          return DateBase.AddDays(BitConverter.ToInt32(data, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(data, 4) / 0.3))
            .ToString("yyyy-MM-dd HH:mm:ss.fff", Invariant);
        case 0x6A:
        case 0x6C:
          double number = (double)new BigInteger(data.AsSpan(1), true) / Math.Pow(10, type.Scale);
          return data[0] == 1 ? number : -number;
        case 0x24:
          return new Guid(data).ToString();
        case 0xE7:
        case 0xEF:
          return Encoding.Unicode.GetString(data);
        case 0xA7:
        case 0xAF:
          return Encoding.Latin1.GetString(data);
        default:
          return data;
      }
    }

    private void WriteValue(TypeInfo type, object value)
    {
      bool isLong = IsLong(type.Type);
      if (value == null || value is DBNull)
      {
        if (isLong) output.Write((ushort)0xFFFF);
        else output.Write((byte)0);
        return;
      }
      byte[] data;
      switch (type.Type)
      {
        case 0x26:
          data = BitConverter.GetBytes(Convert.ToInt64(value, Invariant));
          Array.Resize(ref data, type.MaxLength);
          break;
        case 0x68:
          data = new[] { (byte)(Convert.ToDouble(value, Invariant) != 0 ? 1 : 0) };
          break;
        case 0x6D:
          data = type.MaxLength == 4 ? BitConverter.GetBytes(Convert.ToSingle(value, Invariant)) : BitConverter.GetBytes(Convert.ToDouble(value, Invariant));
          break;
        case 0x6F:
          DateTime date = value is DateTime ? (DateTime)value : DateTime.Parse(Text(value), Invariant);
          data = BitConverter.GetBytes((date.Date - DateBase).Days)
            .Concat(BitConverter.GetBytes((uint)Math.Round(date.TimeOfDay.TotalMilliseconds * 0.3))).ToArray();
          break;
        case 0x6A:
        case 0x6C:
          decimal number = Convert.ToDecimal(value, Invariant);
          data = new byte[type.MaxLength];
          data[0] = (byte)(number < 0 ? 0 : 1);
          new BigInteger(Math.Round(Math.Abs(number) * (decimal)Math.Pow(10, type.Scale))).ToByteArray(true).CopyTo(data, 1);
          break;
        case 0x24:
          data = Guid.Parse(Text(value)).ToByteArray();
          break;
        case 0xA7:
        case 0xAF:
          data = Encoding.Latin1.GetBytes(Text(value));
          break;
        case 0xA5:
        case 0xAD:
          data = value as byte[] ?? Encoding.Unicode.GetBytes(Text(value));
          break;
        default:
          data = Encoding.Unicode.GetBytes(Text(value));
          break;
      }
      if (isLong) output.Write((ushort)data.Length);
      else output.Write((byte)data.Length);
      output.Write(data);
    }

    private static string Text(object value)
    {
      return value is double ? ((double)value).ToString("R", Invariant) : Convert.ToString(value, Invariant);
    }

    private static void SkipHeaders(BinaryReader input)
    {
      input.ReadBytes(input.ReadInt32() - 4);
    }

    private static string BVarchar(BinaryReader input)
    {
      return Encoding.Unicode.GetString(input.ReadBytes(input.ReadByte() * 2));
    }

    private static void BVarchar(BinaryWriter writer, string value)
    {
      writer.Write((byte)value.Length);
      writer.Write(Encoding.Unicode.GetBytes(value));
    }

    /// <summary>
    /// A token with a 2-byte length of what follows.
    /// </summary>
    private void Token(byte token, Action<BinaryWriter> write)
    {
      var content = new MemoryStream();
      write(new BinaryWriter(content));
      output.Write(token);
      output.Write((ushort)content.Length);
      output.Write(content.ToArray());
    }

    /// <summary>
    /// ERROR (0xAA) or INFO (0xAB).
    /// </summary>
    private void Message(byte token, int number, int severity, string text)
    {
      Token(token, w =>
      {
        w.Write(number);
        w.Write((byte)1);
        w.Write((byte)severity);
        w.Write((ushort)text.Length);
        w.Write(Encoding.Unicode.GetBytes(text));
        BVarchar(w, "standin");
        BVarchar(w, string.Empty);
        w.Write(1);
      });
    }

    /// <summary>
    /// DONE (0xFD), DONEPROC (0xFE) or DONEINPROC (0xFF).
    /// </summary>
    private void Done(byte token, int status, int command, long count)
    {
      output.Write(token);
      output.Write((ushort)status);
      output.Write((ushort)command);
      output.Write(count);
    }

    private byte[] ReadMessage(out byte type)
    {
      var message = new MemoryStream();
      var header = new byte[8];
      do
      {
        stream.ReadExactly(header);
        var body = new byte[((header[2] << 8) | header[3]) - 8];
        stream.ReadExactly(body);
        message.Write(body);
      } while ((header[1] & 0x01) == 0);
      type = header[0];
      return message.ToArray();
    }

    private void Send(byte[] payload)
    {
      int offset = 0;
      do
      {
        int length = Math.Min(PacketSize - 8, payload.Length - offset);
        bool last = offset + length == payload.Length;
        stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, ++packetId, 0 });
        stream.Write(payload, offset, length);
        offset += length;
      } while (offset < payload.Length);
    }

    #endregion

    private class TypeInfo
    {
      public byte Type;
      public int MaxLength;
      public byte Precision;
      public byte Scale;

      public TypeInfo(byte type, int maxLength)
      {
        Type = type;
        MaxLength = maxLength;
      }
    }

    private class Parameter
    {
      public string Name;
      public bool Output;
      public TypeInfo Type;
      public object Value;
    }
  }
}

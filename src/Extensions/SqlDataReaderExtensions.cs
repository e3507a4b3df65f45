/*
 * Reads Int32, string and DateTime columns by name by looking up the column's ordinal first. A
 * name that does not exist makes GetOrdinal throw, and a DBNull value makes the typed getter
 * throw.
 */
using System;
using System.Data.SqlClient;

namespace Evrano.Common.Extensions
{
  public static class SqlDataReaderExtensions
  {
    public static int GetInt32(this SqlDataReader reader, string name)
    {
      return reader.GetInt32(reader.GetOrdinal(name));
    }

    public static string GetString(this SqlDataReader reader, string name)
    {
      return reader.GetString(reader.GetOrdinal(name));
    }

    public static DateTime GetDateTime(this SqlDataReader reader, string name)
    {
      return reader.GetDateTime(reader.GetOrdinal(name));
    }
  }
}

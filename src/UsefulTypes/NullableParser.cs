/*
 * Parses strings into nullable numbers and dates. Null or empty text gives null, but malformed
 * text still throws from the underlying Parse. Database bit values map to bool?, or to a fallback
 * value.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;

namespace Evrano.Common.UsefulTypes
{
  public static class NullableParser
  {
    private delegate T ParseDelegate<T>(string s);

    public static int? ParseInt(string s)
    {
      return Parse(s, int.Parse);
    }

    public static double? ParseDouble(string s)
    {
      return Parse(s, double.Parse);
    }

    public static DateTime? ParseDate(string s)
    {
      // The default format reads year-month-day, with optional leading zeros on month and day, in
      // the invariant culture.
      return ParseDate(s, "yyyy-M-d");
    }

    public static DateTime? ParseDate(string s, string format)
    {
      return Parse(s, source => DateTime.ParseExact(source, format, CultureInfo.InvariantCulture));
    }

    public static bool? FromDbBit(object value)
    {
      // Any value not boxed as a bool, DBNull included, gives null.
      if ((value == DBNull.Value) || !(value is bool))
        return null;
      else
        return (bool)value;
    }

    public static bool FromDbBit(object value, bool defaultValue)
    {
      bool? res = FromDbBit(value);
      return res.HasValue ? res.Value : defaultValue;
    }

    private static T? Parse<T>(string s, ParseDelegate<T> parse) where T : struct
    {
      return string.IsNullOrEmpty(s) ? (T?)null : parse(s);
    }
  }
}

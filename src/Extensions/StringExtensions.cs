/*
 * String helpers for escaping, null and empty handling, filtering characters, cutting substrings,
 * lenient parsing and a 64-bit hash. Also here are lazy first-n and last-n enumeration and
 * containers that pair items with their exceptions. Most helpers take a null string and return
 * null, empty or a default instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Evrano.Common.Extensions
{
  public static class StringExstensions
  {
    #region Help Methods

    public static string JsonEscape(this string value)
    {
      // Backslashes are doubled first so that the escapes added afterwards are not escaped a
      // second time. For example, a quote becomes backslash-quote, and an existing backslash
      // becomes two.
      if (value.IsNullOrEmpty()) return value;
      return value
          .Replace("\\", "\\\\")
          .Replace("'", "\\'")
          .Replace("\"", "\\\"")
          .Replace("\r", "\\r")
          .Replace("\n", "\\n")
        ;

    }

    public static string IfEmpty(this string value, string defValue)
    {
      if (!value.IsNullOrEmpty()) return value;
      return defValue;
    }

    public static bool IsNullOrEmpty(this string value)
    {
      return string.IsNullOrEmpty(value);
    }

    public static string OrEmpty(this string value)
    {
      return value ?? string.Empty;
    }

    public static string RemoveIllegalXmlChars(this string xml)
    {
      var str = string.Empty;
      // Keeps tab, newline, carriage return, and the ranges from space to D7FF and from E000 to
      // FFFD. Surrogate halves fall outside these ranges, so characters beyond the basic plane are
      // removed. A null input yields an empty string.
      Func<char, bool> valid = c => (((c >= ' ' && c <= '\ud7ff') || (c >= '\ue000' && c <= '\ufffd')) || (c == '\u0009') || c == '\n') || c == '\r';

      if (xml != null)
      {
        str = new string(xml.Where(valid).ToArray());
      }

      return str;
    }

    public static string RemoveIllegalFileNameChars(this string path)
    {
      if (path == null)
        return string.Empty;
      var illegal = Path.GetInvalidFileNameChars();
      Func<char, bool> isValidChar = c => !illegal.Contains(c);
      return new string(path.Where(isValidChar).ToArray());
    }

    public static string RemoveChars(this string str, char[] chars)
    {
      if (str == null)
        return string.Empty;

      Func<char, bool> isValidChar = c => !chars.Contains(c);
      return new string(str.Where(isValidChar).ToArray());
    }

    public static bool IsAnyOf(this string source, params string[] variants)
    {
      return IsAnyOf(source, false, variants);
    }

    public static bool IsAnyOf(this string source, bool ignoreCase, params string[] variants)
    {
      // Uses ordinal comparison; a null source matches a null variant.
      return variants.Any(other => string.Compare(source, other, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) == 0);
    }

    public static string F(this string source, params object[] args)
    {
      return string.Format(source, args);
    }

    /// <summary>
    /// Formats each item through formatStr as {0} and joins the results. For example, "[{0}]" over
    /// 1 and 2 gives "[1][2]".
    /// </summary>
    public static string ToString(this IEnumerable source, string formatStr)
    {
      if (source == null)
        return null;

      var res = new StringBuilder();
      foreach (var obj in source)
        res.AppendFormat(formatStr, obj);

      return res.ToString();
    }

    public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
    {
      foreach (var item in source)
        action(item);
    }

    /// <summary>
    /// Lazy: items are read only as enumeration goes on and reading stops after length of them, so
    /// an endless source works. A length of zero or less yields nothing.
    /// </summary>
    public static IEnumerable<T> Top<T>(this IEnumerable<T> source, int length)
    {
      var i = 0;
      foreach (var item in source)
      {
        if (i >= length)
          break;

        yield return item;
        i++;
      }
    }

    public static IEnumerable<T> Bottom<T>(this IEnumerable<T> source, int length)
    {
      // Returns the last length items in reverse order, last item first; for example, 1 to 5 with
      // length 2 gives 5, 4. Reverse buffers the whole source first.
      var rev = source.Reverse();
      var i = 0;
      foreach (var item in rev)
      {
        if (i >= length)
          break;

        yield return item;
        i++;
      }
    }

    public static bool Equal(this string src, string compared)
    {
      // Null and empty count as equal to each other; other values compare ordinally and ignore
      // case.
      if (src.IsNullOrEmpty()) return compared.IsNullOrEmpty();
      return string.Equals(src, compared, StringComparison.OrdinalIgnoreCase);
    }

    public static string Left(this String value, int length)
    {
      if (length < 0)
      {
        throw new ArgumentOutOfRangeException("length");
      }
      // A length longer than the string returns the whole string. The length check runs before the
      // null check, so a null value with a negative length throws.
      return value == null ? null : value.Substring(0, Math.Min(length, value.Length));
    }

    public static string Right(this String value, int length)
    {
      if (value == null)
      {
        return null;
      }
      if (length < 0)
      {
        throw new ArgumentOutOfRangeException("length");
      }
      int valLength = value.Length;
      int retLength = Math.Min(valLength, length);
      int offset = valLength - retLength;

      return value.Substring(offset, retLength);
    }

    public static string ToEndAfterPos(this String value, int afterPos)
    {
      if (value == null)
      {
        return null;
      }
      if (afterPos < 0)
      {
        throw new ArgumentOutOfRangeException("afterPos");
      }
      int valLength = value.Length;
      // Returns the text after index afterPos; for example, "abcdef" with 1 gives "cdef". After
      // the increment, the Min test holds only when afterPos+1 is at most the length, so a
      // position at or past the last character gives empty.
      afterPos++;
      // bastard offset is (length+1)
      int retLength = Math.Min(valLength, afterPos);
      if (retLength == afterPos)
      {
        return value.Substring(afterPos);
      }
      return string.Empty;
    }

    public static int ToInt(this string value, int defaultValue)
    {
      if (!value.IsNullOrEmpty())
      {
        int result;
        // Text that cannot be parsed, including a number beyond int range, falls back to
        // defaultValue.
        return !int.TryParse(value, out result) ? defaultValue : result;
      }
      return defaultValue;
    }

    public static T ToEnum<T>(this string value)
    {
      // Enum.Parse is case-sensitive in this overload and throws on an unknown name or a null
      // value.
      return (T)Enum.Parse(typeof(T), value);
    }

    /// <summary>
    /// Get Hash code for string but by using Long integer to prevent Hash collisions
    /// </summary>
    public static long GetLongHashCode(this string value)
    {
      if (value.IsNullOrEmpty())
        return 0;

      var len = value.Length;
      // Hashes a front part, which is the longer half when the length is odd, and a back part
      // starting at len/2, so for an odd length the middle character is in both. For example,
      // "abc" hashes "ab" and "bc". The back hash is shifted into the high 32 bits, and the
      // sign-extended front hash is added to it.
      var half = len / 2;
      var one = value.Substring(0, len - half);
      var two = half == 0 ? "" : value.Substring(half);

      long h1 = one.GetHashCode();
      long h2 = two.GetHashCode();

      return (h2 << 32) + h1;
    }

    public static DateTime ToDateTime(this String value, DateTime defaultValue)
    {
      if (!value.IsNullOrEmpty())
      {
        DateTime result;
        if (!DateTime.TryParse(value, out result)) return defaultValue;
        return result;
      }
      return defaultValue;
    }

    public static object Null(this object value)
    {
      // Maps DBNull.Value to null; every other value, null included, passes through unchanged.
      return value == DBNull.Value ? null : value;
    }

    public static string FoundKeyValue(this string page, string key, string after, string before)
    {
      if (page == null)
      {
        return null;
      }
      // Finds key, then the first after marker past it, and returns the text up to the next before
      // marker. For example, page "id: [42]" with key "id", after "[" and before "]" gives "42".
      // Any missing marker gives empty, and a null page gives null.
      var i = page.IndexOf(key);
      if (i < 0)
      {
        return string.Empty;
      }
      i = page.IndexOf(after, i + key.Length);
      if (i < 0)
      {
        return string.Empty;
      }
      i += after.Length;
      var j = page.IndexOf(before, i);
      if (j >= 0)
      {
        return page.Substring(i, j - i);
      }
      return string.Empty;
    }


    #endregion Help Methods
  }

  /// <summary>
  /// Exception that carries the per-item failures collected in a ListWEx.
  /// </summary>
  public class ForEachException<T> : Exception
  {
    public ListWEx<T> Exceptions { get; private set; }

    /// <param name="message">The error message that explains the reason for the exception.</param>
    public ForEachException(string message, ListWEx<T> exceptions)
      : base(message)
    {
      Exceptions = exceptions;
    }
  }


  /// <summary>
  /// Item with its occured exception.
  /// </summary>
  public class ListItemContainer<T>
  {
    public T Item { get; set; }
    public Exception Exception { get; set; }
  }

  /// <summary>
  /// List with occured exceptions.
  /// </summary>
  public class ListWEx<T> : List<ListItemContainer<T>>
  {
  }
}

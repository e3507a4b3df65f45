using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Evrano.Common.Extensions
{
  public static class ListExtensions
  {
    /// <summary>
    /// Counts occurrences of each element; null entries of reference types are skipped, while
    /// value-type entries are always counted.
    /// </summary>
    public static Dictionary<T, int> CountElements<T>(this List<T> source)
    {
      var result = new Dictionary<T, int>(source.Count / 2);
      for (var i = 0; i < source.Count; i++)
      {
        if (source[i] is ValueType || !Equals(source[i], default(T)))
        {
          if (result.ContainsKey(source[i]))
          {
            result[source[i]]++;
          }
          else
          {
            result[source[i]] = 1;
          }
        }
      }
      return result;
    }

    public static List<T> Distinct<T>(this List<T> source)
    {
      // The dictionary keeps one key per distinct value, so later duplicates only overwrite the
      // flag; a dictionary takes no null key, so null is only flagged.
      var marker = new Dictionary<T, bool>(source.Count/2);
      var hasNull = false;

      for (var i = 0; i < source.Count; i++)
        if (source[i] == null)
          hasNull = true;
        else
          marker[source[i]] = true;

      // Keys come back in dictionary enumeration order, not in the list's first-occurrence order;
      // a null comes last.
      var result = new List<T>(marker.Keys);
      if (hasNull)
        result.Add(default(T));
      return result;
    }


    public static int Count<T>(this List<T> source, Predicate<T> predicate)
    {
      var res = 0;
      for (var i = 0; i < source.Count; i++)
      {
        if (predicate(source[i]))
          res++;
      }

      return res;
    }

    /// <summary>
    /// Appends the separator after every item, then trims the last one; an empty list returns an
    /// empty string before any trimming.
    /// </summary>
    public static string Join<T> (this List<T> source, string separator)
    {
      if (source.Count == 0)
        return string.Empty;

      var result = new StringBuilder();

      source.ForEach(item => result.Append(item).Append(separator));

      result.Remove(result.Length - separator.Length, separator.Length);

      return result.ToString();

    }

    /// <summary>
    /// Index / chunkSize groups consecutive items, e.g. 5 items with size 2 give [0,1], [2,3], [4].
    /// </summary>
    public static List<List<T>> Chunk<T>(this List<T> source, int chunkSize)
    {
      return source
        .Select((x, i) => new {Index = i, Value = x})
        .GroupBy(x => x.Index/chunkSize)
        .Select(x => x.Select(v => v.Value).ToList())
        .ToList();
    }
  }
}

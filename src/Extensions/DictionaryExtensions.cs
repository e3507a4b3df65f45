using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Evrano.Common.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Converts dictionary to array of 
        /// Json javascript objects.
        /// This method will require changes,
        /// because currently it generates simple object 
        /// with one property - key of Dictionary, 
        /// and value - value of that key. 
        /// </summary>
        /// <param name="source">Current dictionary.</param>
        /// <returns>Jsonized objects array (string).</returns>
        public static string ToJsonObjectsArray(this Dictionary<string, string> source)
        {
            // Keys and values are escaped by JsonEscape and written as JSON strings.
            StringBuilder result = new StringBuilder("[");

            foreach (string key in source.Keys)
            {
                result.AppendFormat("{{\"{0}\":\"{1}\"}},", key.JsonEscape(), source[key].JsonEscape());
            }

            // Drops the trailing comma; an empty dictionary leaves just "[" and yields "[]".
            if (result.Length > 1) { result.Remove(result.Length - 1, 1); }
            result.Append("]");
            return result.ToString();
        }

        public static bool TrySetValue<TKey, TValue>(this Dictionary<TKey, TValue> source, TKey key, TValue value)
        {
            // Only existing keys are updated; a missing key is never added and the call returns
            // false.
            if (source.Keys.Contains(key))
            {
                source[key] = value;
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}

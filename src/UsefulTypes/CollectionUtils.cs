/*
 * Joins collections and dictionaries into one string: each item is followed by a separator, and
 * the last separator is then cut off. Item text comes from IStringRepresentable.GetString, from
 * the strings themselves or from an extractor function. Dictionary pairs are written as key, pair
 * separator, value. Output order follows the enumeration of the collection or of the dictionary's
 * Keys.
 */
using System.Collections.Generic;
using System.Text;

namespace Evrano.Common.UsefulTypes
{
    public static class CollectionUtils
    {
        public static string ListToString<T>( IEnumerable<T> collection, string separator ) where T : IStringRepresentable
        {
            var sb = new StringBuilder();

            // Items must be non-null, since GetString is called on each one.
            foreach( T item in collection )
                sb.Append( item.GetString() ).Append( separator );

            // Removes exactly one separator length from the end: "a" and "b" joined with ", "
            // build "a, b, " (6 characters) and become "a, b". An empty collection gives an empty
            // string, because with a non-empty separator the check fails and nothing is removed.
            if( sb.Length >= separator.Length )
                sb.Remove( sb.Length - separator.Length, separator.Length );

            return sb.ToString();
        }

        public static string ListToString( IEnumerable<string> collection, string separator )
        {
            var sb = new StringBuilder();

            foreach( string item in collection )
                sb.Append( item ).Append( separator );

            if( sb.Length >= separator.Length )
                sb.Remove( sb.Length - separator.Length, separator.Length );

            return sb.ToString();
        }

        public static string DictionaryToString<T1, T2>( IDictionary<T1, T2> dictionary, string pairSeparator, string itemsSeparator ) where T1 : IStringRepresentable where T2 : IStringRepresentable
        {
            var sb = new StringBuilder();

            foreach( T1 item in dictionary.Keys )
                sb.Append( item.GetString() ).Append( pairSeparator ).Append( dictionary[ item ].GetString() ).Append( itemsSeparator );

            if( sb.Length >= itemsSeparator.Length )
                sb.Remove( sb.Length - itemsSeparator.Length, itemsSeparator.Length );

            return sb.ToString();
        }

        public static string DictionaryToString<T>( IDictionary<string, T> dictionary, string pairSeparator, string itemsSeparator, System.Func<T, string> extractor )
        {
            var sb = new StringBuilder();

            foreach( string item in dictionary.Keys )
                sb.Append( item ).Append( pairSeparator ).Append( extractor( dictionary[ item ] ) ).Append( itemsSeparator );

            if( sb.Length >= itemsSeparator.Length )
                sb.Remove( sb.Length - itemsSeparator.Length, itemsSeparator.Length );

            return sb.ToString();
        }

        public static string DictionaryToString( IDictionary<string, string> dictionary, string pairSeparator, string itemsSeparator )
        {
            var sb = new StringBuilder();

            foreach( string item in dictionary.Keys )
                sb.Append( item ).Append( pairSeparator ).Append( dictionary[ item ] ).Append( itemsSeparator );

            if( sb.Length >= itemsSeparator.Length )
                sb.Remove( sb.Length - itemsSeparator.Length, itemsSeparator.Length );

            return sb.ToString();
        }
    }
}

/*
 * Reads an XAttribute that may be absent as a nullable int, a nullable double or a string,
 * returning null for a missing attribute and leaving the text to NullableParser otherwise. Callers
 * can therefore chain element.Attribute(name) directly, since that call returns null when the
 * attribute is not there.
 */
using System.Xml.Linq;
using Evrano.Common.UsefulTypes;

namespace Evrano.Common.Extensions
{
    public static class LinqToXmlExtensions
    {
        public static int? ConvertToInt32(this XAttribute attribute)
        {
            if( attribute != null )
                return NullableParser.ParseInt( attribute.Value );
            return null;
        }

        public static double? ConvertToDouble( this XAttribute attribute )
        {
            if( attribute != null )
                return NullableParser.ParseDouble( attribute.Value );
            return null;
        }

        public static string ConvertToString( this XAttribute attribute )
        {
            if( attribute != null )
                return attribute.Value;
            return null;
        }
    }
}

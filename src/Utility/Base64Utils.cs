/*
 * Converts between strings and Base64, using ISO-8859-1 as the default text encoding so that each
 * character up to U+00FF maps to exactly one byte. Decode restores missing '=' padding before
 * decoding. GetBytes, GetString and Decode(byte[]) use the same encoding, so Decode(Encode(s))
 * returns s for such text.
 */
using System.Text;

namespace Evrano.Common.Utility
{
    public static class Base64Utils
    {
        private static readonly Encoding enc = Encoding.GetEncoding( "iso-8859-1" );

        public static string Encode( string data )
        {
            return Encode( data, enc );
        }

        public static string Encode( string data, Encoding encoding )
        {
            return Encode( encoding.GetBytes( data ) );
        }

        public static string Encode( byte[] data )
        {
            return System.Convert.ToBase64String( data );
        }

        public static string Decode( string data )
        {
            return GetString( System.Convert.FromBase64String( PadX4( data ) ) );
        }

        public static string Decode( byte[] data )
        {
            return enc.GetString( data );
        }

        public static string PadX4( string data )
        {
            // Pads to the next multiple of 4: a 6-character input gets (4 - 2) % 4 = 2 '='
            // characters, while an 8-character input gets (4 - 0) % 4 = 0.
            return data.PadRight( data.Length + ( 4 - data.Length % 4 ) % 4, '=' );
        }

        public static byte[] Decode( string data, bool isByte )
        {
            if( !isByte )
                return null;
            // Padding is added here as well, so input whose '=' characters were stripped still
            // decodes.
            data = PadX4( data );
            return System.Convert.FromBase64String( data );
        }

        public static byte[] GetBytes( string data )
        {
            return enc.GetBytes( data );
        }

        public static string GetString( byte[] data )
        {
            return enc.GetString( data );
        }
    }
}

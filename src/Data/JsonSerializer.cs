using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Evrano.Common.Data
{
    public class JsonSerializer
    {
        /// <summary>
        /// Reads JSON using the system default ANSI code page, not UTF-8; returns null if the
        /// result is not a T.
        /// </summary>
        public static T Deserialize<T>( string jsonString ) where T : class
        {
            var ser = new DataContractJsonSerializer( typeof( T ) );
            using( var ms = new MemoryStream( Encoding.Default.GetBytes( jsonString ) ) )
                return ser.ReadObject( ms ) as T;
        }
    }
}

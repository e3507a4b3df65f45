using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Evrano.Common.Data
{
    public class JsonSerializer
    {
        /// <summary>
        /// Reads JSON as UTF-8, the encoding the JSON reader expects; returns null if the
        /// result is not a T.
        /// </summary>
        public static T Deserialize<T>( string jsonString ) where T : class
        {
            var ser = new DataContractJsonSerializer( typeof( T ) );
            using( var ms = new MemoryStream( Encoding.UTF8.GetBytes( jsonString ) ) )
                return ser.ReadObject( ms ) as T;
        }
    }
}

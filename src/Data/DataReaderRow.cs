/*
 * Lets a typed row class read the current record of an IDataReader by column index or name, with
 * database nulls returned as null or as default values. A row gets its reader either from New<T>,
 * which attaches an existing reader, or from foreach, which closes any open reader, runs Command
 * and returns an enumerator that moves the same reader forward. At every step that enumerator
 * yields this same row object. Read, NextResult and Close pass straight through to the reader, and
 * Dispose releases the reader before the base class.
 */
using System;
using System.Collections;
using System.Data;

namespace Evrano.Common.Data
{
    public abstract class DataReaderRow : DLBase, IReadable
    {
        protected IDataReader reader;

        public object this[ int index ]
        {
            get
            {
                object item = reader[ index ];
                // DBNull.Value is a single shared instance, so the reference comparison detects
                // it; a NULL column comes back as null.
                return item == DBNull.Value ? null : item;
            }
        }

        public object this[ string name ]
        {
            get
            {
                object item = reader[ name ];
                return item == DBNull.Value ? null : item;
            }
        }

        public IDataReader Reader
        {
            get { return reader; }
            set { reader = value; }
        }

        public bool Read()
        {
            return reader.Read();
        }

        public bool NextResult()
        {
            return reader.NextResult();
        }

        public void Close()
        {
            reader.Close();
        }

        public static T New<T>( IDataReader reader ) where T : DataReaderRow, new()
        {
            T rdr = new T();
            rdr.reader = reader;
            return rdr;
        }

        protected T Get<T>( string name )
        {
            object item = reader[ name ];
            // The cast unboxes or casts by reference and does no conversion, so a bigint column
            // read as Get<int> throws InvalidCastException; a NULL column gives default(T), for
            // example 0 for int.
            if( item != DBNull.Value )
                return ( T )item;
            return default( T );
        }

        public T Get<T>( int i )
        {
            object item = reader[ i ];
            if( item != DBNull.Value )
                return ( T )item;
            return default( T );
        }

        public IEnumerator GetEnumerator()
        {
            // Any reader still open from New<T> or an earlier enumeration is closed before it is
            // replaced by a fresh one.
            if( reader != null && !reader.IsClosed )
                reader.Close();
            reader = Command.ExecuteReader();
            return new DataReaderEnumerator() { Row = this, Reader = reader };
        }

        public override void Dispose()
        {
            if( reader != null )
            {
                reader.Dispose();
                reader = null;
            }
            base.Dispose();
        }
    }

    internal class DataReaderEnumerator : IEnumerator
    {
        internal DataReaderRow Row;
        internal IDataReader Reader;

        public object Current
        {
            // Current is always the row itself; it shows new values because it reads from the
            // shared reader that MoveNext has just advanced.
            get { return Row; }
        }

        public bool MoveNext()
        {
            return Reader.Read();
        }

        public void Reset()
        {
        }
    }
}

/*
 * Event argument that carries one value of any type, set once at construction.
 */
using System;

namespace Evrano.Common.UsefulTypes
{
    public class EventArgs<T> : EventArgs
    {
        public T Value { get; private set; }

        public EventArgs( T value )
        {
            Value = value;
        }
    }
}

/*
 * Mutable holder for three values of independent types, created empty and filled through its
 * setters.
 */
namespace Evrano.Common.UsefulTypes
{
    public class Triplet<T, U, V>
    {
        public T First
        {
            get;
            set;
        }

        public U Second
        {
            get;
            set;
        }

        public V Third
        {
            get;
            set;
        }
    }
}

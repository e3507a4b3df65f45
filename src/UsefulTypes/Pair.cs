/*
 * Mutable holder of two values of possibly different types, with a variant for two values of the
 * same type. The parameterless constructors leave both values at their defaults.
 */
namespace Evrano.Common.UsefulTypes
{
  public class Pair<T, U>
  {
    private T first;
    private U second;

    public Pair(T first, U second)
    {
      this.first = first;
      this.second = second;
    }

    public Pair()
    {
    }

    public T First
    {
      get { return first; }
      set { first = value; }
    }

    public U Second
    {
      get { return second; }
      set { second = value; }
    }
  }

  public class Pair<T> : Pair<T, T>
  {
    public Pair(T first, T second) : base(first, second)
    {
    }

    public Pair()
    {
    }
  }
}

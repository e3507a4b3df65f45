using System;
using System.Collections.Generic;
using Evrano.Common.Data;

namespace Evrano.Common.UsefulTypes
{
  /// <summary>
  /// A class that simplifies comparing 2 objects, avoiding NullObjectException wherever possible
  /// </summary>
  public static class StaticComparer
  {
    /// <summary>
    /// For one of each object's side is null, considers 2 objects equal only if both are null, otherwise the objects are never equal. For else makes a regular comparison
    /// </summary>
    /// <typeparam name="T">The objects type</typeparam>
    /// <param name="obj1">First object in the comparison</param>
    /// <param name="obj2">Second object in the comparison</param>
    /// <returns>True if objects are equal, false otherwise</returns>
    public static bool Compare<T>(T obj1, T obj2) where T : class, IComparable<T>
    {
      if (obj1 == null || obj2 == null)
      {
        // With at least one side null, the pair is equal only when both references are null.
        return obj1 == obj2;
      }
      else
      {
        return obj1.CompareTo(obj2) == 0;
      }
    }

    /// <summary>
    /// This is implemented because in .Net, there are no support for comparing lists
    /// </summary>
    public static bool CompareLists<T>(List<T> list1, List<T> list2) where T : EntityBase<T>, IComparable
    {
      // Two null lists are equal, and one null list is never equal to a non-null one.
      if (list1 == null || list2 == null)
        return list1 == list2;

      if (list1.Count != list2.Count)
        return false;

      for (var i = 0; i < list1.Count; i++)
      {
        var el1 = list1[i];
        var el2 = list2[i];

        if (el1 != null)
        {
          // The element's own CompareTo decides equality, and el2 may be null here.
          if (el1.CompareTo(el2) != 0)
            return false;
        }
        else
        {
          if (el2 != null)
            return false;
        }
      }

      return true;
    }
  }
}

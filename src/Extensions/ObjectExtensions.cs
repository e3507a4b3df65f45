/*
 * Null-tolerant helpers plus two reflective deep comparisons. IsEqualTo returns a bool: two nulls
 * match, values of different runtime types never match, IComparable values compare through
 * CompareTo, other sequences compare item by item in order, and anything else compares every
 * property recursively. CheckEqual follows the same order but throws ArgumentException at the
 * first difference, wrapping the inner error with each property name on the way up. It also skips
 * the property names listed in a class-level ComparingAttribute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Evrano.Common.Extensions
{
  public static class ObjectExtensions
  {
    /// <summary>
    /// When source is null, action is not called and default(TRes) is returned. For example, a null
    /// string with s =&gt; s.Length yields 0.
    /// </summary>
    public static TRes IfNotNull<T, TRes>(this T source, Func<T, TRes> action)
      where T : class
    {
      if (source == null)
        return default(TRes);

      return action(source);
    }

    /// <summary>
    /// return Null (or default value) if source and value is the same reference, otherwise return source
    /// </summary>
    public static T NullIf<T>(this T source, T value)
      where T : class
    {
      // Compares references only, so an equal but separate instance is returned unchanged.
      return ReferenceEquals(source, value) ? null : source;
    }

    /// <summary>
    /// Compare TO objects by properties
    /// we think that its slow method !!!
    /// please use it only constuctions like
    /// Value.IsEqualTo(ExpectedValue)
    /// where Value and ExpectedValue is
    /// any type (classes or primitive)
    /// </summary>
    public static bool IsEqualTo<T>(this T srcObject, T dstObject)
    {
      if (srcObject == null && dstObject == null)
        return true;

      if (srcObject == null)
        return false;

      if (dstObject == null)
        return false;

      // Runtime types are compared, so a derived instance never equals a base-typed one, even when
      // the values match.
      var srcObjType = srcObject.GetType();
      var dstObjType = dstObject.GetType();

      if (srcObjType == dstObjType)
      {
        // IComparable is tested before IEnumerable, so strings compare as whole values rather than
        // character by character.
        if (srcObject is IComparable)
          return ((IComparable)srcObject).CompareTo(dstObject) == 0;

        // Compares items pairwise in order; sequences of different lengths are not equal.
        if (srcObject is IEnumerable)
        {
          var dstObjEnumerator = ((IEnumerable)dstObject).GetEnumerator();

          foreach (var item in (IEnumerable)srcObject)
          {
            if (!dstObjEnumerator.MoveNext())
              return false;

            if (!item.IsEqualTo(dstObjEnumerator.Current))
              return false;
          }

          return !dstObjEnumerator.MoveNext();

        }

        // Only properties are visited, not fields, so a type with no properties counts any two of
        // its instances as equal.
        var propertyInfoArray = srcObjType.GetProperties();
        foreach (var propInfo in propertyInfoArray)
        {
          var srcProp = srcObjType.GetProperty(propInfo.Name);
          var dstProp = dstObjType.GetProperty(propInfo.Name);

          var srcPropertyValue = srcProp.GetValue(srcObject, null);
          var destPropertyValue = dstProp.GetValue(dstObject, null);

          // The recursion infers T as object, so property values are then compared by their own
          // runtime types.
          var isEqual = srcPropertyValue.IsEqualTo(destPropertyValue);

          if (!isEqual)
            return false;
        }
        return true;
      }

      return false;
    }


    private static void CheckEqual(this object srcObject, object dstObject)
    {
      if (srcObject == null && dstObject == null)
        return;

      // A null on only one side throws ArgumentNullException. That type derives from
      // ArgumentException, so the property loop also catches and wraps it.
      if (srcObject == null)
        throw new ArgumentNullException("srcObject");

      if (dstObject == null)
        throw new ArgumentNullException("dstObject");


      var srcObjType = srcObject.GetType();
      var dstObjType = dstObject.GetType();

      if (srcObjType == dstObjType)
      {

        if (srcObject is IComparable)
        {
          var res = ((IComparable)srcObject).CompareTo(dstObject) == 0;
          if (!res)
            throw new ArgumentException(srcObjType.Name);
          return;
        }

        if (srcObject is IEnumerable)
        {
          var dstObjEnumerator = ((IEnumerable)dstObject).GetEnumerator();

          foreach (var item in (IEnumerable)srcObject)
          {
            if (!dstObjEnumerator.MoveNext())
              throw new ArgumentException(srcObjType.Name);
            CheckEqual(item, dstObjEnumerator.Current);
          }
          if (dstObjEnumerator.MoveNext())
            throw new ArgumentException(srcObjType.Name);
          return;

        }

        var propertyInfoArray = srcObjType.GetProperties();
        // Only the first ComparingAttribute on the class, counting inherited ones, supplies the
        // names to skip.
        var classAttributes = srcObjType.GetCustomAttributes(typeof(ComparingAttribute), true);

        var ignoreProperties = classAttributes.Length > 0 ? ((ComparingAttribute)classAttributes[0]).IgnoreProperties : null;

        foreach (var propInfo in propertyInfoArray)
        {
          var propName = propInfo.Name;

          if (ignoreProperties != null && ignoreProperties.Contains(propName))
            continue;

          var srcProp = srcObjType.GetProperty(propName);
          var dstProp = dstObjType.GetProperty(propName);

          var attributes = srcProp.GetCustomAttributes(typeof(ComparingAttribute), true);
          if (attributes.Length > 0)
            continue;

          var srcPropertyValue = srcProp.GetValue(srcObject, null);
          var destPropertyValue = dstProp.GetValue(dstObject, null);

          try
          {
            srcPropertyValue.CheckEqual(destPropertyValue);
          }
          catch (ArgumentException exc)
          {
            // Each level rewraps the error with its own property name. For example, a mismatch in
            // Address.City throws with message Address; its inner exception has message City, and
            // that inner one has the compared value's type name.
            throw new ArgumentException(propInfo.Name, exc);
          }
        }
        return;
      }

      throw new ArgumentException(srcObjType.Name);
    }

    /// <summary>
    /// Use this method for slow checking only (Asserts, Tests)
    /// For ignoring some properties, use 'ComparingAttribute' before class definition where it property checking 
    /// should be ignored.
    /// </summary>
    [Obsolete("Use this method for slow checking only (Asserts, Tests)." +
 " For ignoring some properties, use 'ComparingAttribute' before class definition where it property checking " +
 "should be ignored.")]
    public static void CheckEqual<T>(this T srcObject, T dstObject)
    {
      // Casting both arguments to object sends the call to the private overload instead of back
      // into this generic one.
      CheckEqual((object)srcObject, (object)dstObject);
    }

    /// <summary>
    /// NULL safe ToString()
    /// </summary>
    public static string ToStringSafe(this object source)
    {
      return source == null ? null : source.ToString();
    }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class ComparingAttribute : Attribute
  {
    /// <summary>
    /// Copies the given names into a new list; a null array makes AddRange throw.
    /// </summary>
    public ComparingAttribute(string[] ignoreProperties)
    {
      IgnoreProperties = new List<string>();
      IgnoreProperties.AddRange(ignoreProperties);
    }

    public List<string> IgnoreProperties { get; private set; }
  }
}

/*
 * Finds the public properties of a type whose type is List<X> with X assignable to T, then runs an
 * action on every item of those lists in a given object. InitFor fills the PropertyInfo list once.
 * DoActionForEachProperty reads each listed property from context, skips lists that are null and
 * casts every element to T.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Evrano.Common.Extensions
{
    public static class PropertyInfoListEx
    {
        public static void DoActionForEachProperty<T>( this List<PropertyInfo> propInfos, Action<T> action, object context )
        {
            propInfos.ForEach( pi =>
            {
                var list = ( IList )pi.GetValue( context, null );
                if( list == null )
                    return;
                foreach( T item in list )
                {
                    action( item );
                }
            } );
        }

        public static void InitFor<TContext, T>( this List<PropertyInfo> propList )
        {
            Type type = typeof( TContext );

            PropertyInfo[] proprties = type.GetProperties();
            proprties.ForEach( pi =>
                {
                    if( !pi.PropertyType.IsGenericType ) return;

                    var genericType = pi.PropertyType.GetGenericArguments();
                    // Only List<> itself qualifies, not other generic collections: with T = Base,
                    // a List<Derived> property is added, while IList<Derived> or a Dictionary is
                    // skipped.
                    bool isListDef = pi.PropertyType.GetGenericTypeDefinition() == typeof( List<> );
                    if( isListDef && typeof( T ).IsAssignableFrom( genericType[ 0 ] ) )
                        propList.Add( pi );
                } );
        }
    }
}

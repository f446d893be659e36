/*
 * Reflection extension helpers: a shallow copy of properties between two objects, matched by name,
 * and a search for the types in an assembly that are assignable to a base type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace LadybugCore.Utilities
{ 
    public static class Reflection
    {
        /// <summary>
        /// Copies each readable source property to the destination property of the same name, if
        /// that property has a non-private instance setter and a type assignable from the source
        /// type. An int source copies to an object target, but a long does not copy to an int.
        /// Values are assigned as they are, so reference-typed properties end up shared.
        /// </summary>
        public static void CopyProperties(this object source, object destination)
        {
            if (source == null || destination == null)
                throw new Exception("Source or/and Destination Objects are null");

            // Getting the Types of the objects
            Type typeDest = destination.GetType();

            foreach (var sourceProperty in source.GetType().GetProperties()
                    .Select(srcProp => new
                    {
                        srcProp,
                        targetProperty = typeDest.GetProperty(srcProp.Name),
                    })
                    .Where(c => c.srcProp.CanRead
                        && c.targetProperty != null
                        && (c.targetProperty.GetSetMethod(true) != null && !c.targetProperty.GetSetMethod(true).IsPrivate)
                        && (c.targetProperty.GetSetMethod(true).Attributes & MethodAttributes.Static) == 0
                        && c.targetProperty.PropertyType.IsAssignableFrom(c.srcProp.PropertyType))
                    .Select(c => new
                    {
                        sourceProperty = c.srcProp,
                        targetProperty = c.targetProperty
                    })
                    )
            {
                sourceProperty.targetProperty.SetValue(destination, sourceProperty.sourceProperty.GetValue(source, null), null);
            }
        }

        /// <summary>
        /// Includes baseType itself when it is in the assembly, as well as abstract types and
        /// interfaces assignable to it.
        /// </summary>
        public static IEnumerable<Type> FindDerivedTypes(this Type baseType, Assembly assembly)
        {
            return assembly.GetTypes().Where(t => baseType.IsAssignableFrom(t));
        }
    }
}

using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

namespace LORRAVIA
{
    /// <summary>
    /// Utility extensions for using <seealso cref="Type"/> and reflection, 
    /// not necessarily specific to LORRAVIA.
    /// </summary>
    public static class TypeExtensions
    {
        public static bool IsOrIsSubclassOf(this Type thisType, Type comparisonType)
        {
            // Interfaces are not matched here. Use the ImplementsInterface variants for those.
            return thisType == comparisonType || thisType.IsSubclassOf(comparisonType);
        }

        /// <summary>
        /// A more naunced check of whether an interface is implemented. The standard
        /// <see cref="Type.IsAssignableFrom(Type)"/> returns true if the type *is* the interface. This version ensures the type is *not*
        /// the interface, and then checks if its implementing it.
        /// </summary>
        /// <param name="thisType"></param>
        /// <param name="comparisonType"></param>
        /// <returns></returns>
        public static bool ImplementsInterface(this Type thisType, Type comparisonType)
        {
            // False when comparisonType is a class, even if thisType derives from it. The
            // interface type itself is excluded as a match for itself.
            return comparisonType.IsInterface && comparisonType != thisType && comparisonType.IsAssignableFrom(thisType);
        }

        /// <summary>
        /// Equivalant of <see cref="Type.IsSubclassOf(Type)"/> plus <see cref="ImplementsInterface"/>.
        /// </summary>
        /// <param name="thisType"></param>
        /// <param name="comparisonType"></param>
        /// <returns></returns>
        public static bool IsSubclassOfOrImplementsInterface(this Type thisType, Type comparisonType)
        {
            // A type equal to comparisonType returns false here.
            return thisType.IsSubclassOf(comparisonType) || ImplementsInterface(thisType, comparisonType);
        }

        /// <summary>
        /// <see cref="IsOrIsSubclassOf(Type, Type)"/> plus <see cref="ImplementsInterface"/>.
        /// </summary>
        /// <param name="thisType"></param>
        /// <param name="comparisonType"></param>
        /// <returns></returns>
        public static bool IsOrIsSubclassOfOrImplementsInterface(this Type thisType, Type comparisonType)
        {
            // Equality is added in front, so passing the interface type itself as thisType now
            // returns true.
            return thisType == comparisonType || IsSubclassOfOrImplementsInterface(thisType, comparisonType);
        }

        /// <summary>
        /// Item1 is the type to compare with. Item2 decides whether subtypes and implementers also
        /// pass.
        /// </summary>
        public static bool PassesFilter(this Type thisType, Tuple<Type, bool> typeFilter)
        {
            return PassesFilter(thisType, typeFilter.Item1, typeFilter.Item2);
        }

        public static bool PassesFilter(this Type thisType, Type comparisonType, bool includeSubTypes)
        {
            if (!includeSubTypes)
            {
                // An exact match only. Derived types fail.
                return (thisType == comparisonType);
            }
            else
            {
                // Matches the type itself, its subclasses, and, when comparisonType is an
                // interface, the types that implement it.
                return thisType.IsOrIsSubclassOfOrImplementsInterface(comparisonType);
            }
        }

        /// <summary>
        /// Scans every type in every assembly loaded in the current domain, so the result depends
        /// on which assemblies are loaded when it is enumerated. Evaluation is deferred until the
        /// sequence is enumerated.
        /// </summary>
        public static IEnumerable<Type> GetAllDerivedTypes(this Type type, bool including_self)
        {
            if (type != null)
            {
                // GetTypes throws ReflectionTypeLoadException when an assembly's types cannot all
                // be loaded. That exception surfaces during enumeration, not at this call.
                return AppDomain.CurrentDomain.GetAssemblies().SelectMany(domainAssembly => domainAssembly.GetTypes())
                    .Where(a => type.IsAssignableFrom(a) && ( including_self || a.IsSubclassOfOrImplementsInterface(type))).Select(a => a);
            }
            // A null type gives an empty sequence.
            return Enumerable.Empty<Type>();
        }
    }
}

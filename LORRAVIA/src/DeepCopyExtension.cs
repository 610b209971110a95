using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace LORRAVIA
{
    public static class DeepCopyExtension
    {
        /// <summary>
        /// A copy sharing no mutable object with the source: every field is copied, arrays and
        /// objects recursively, strings and other immutable values as they are. An object reached
        /// twice is copied once, so shared references and cycles stay as they were. Delegates are
        /// shared, not copied.
        /// </summary>
        public static T DeepCopyClone<T>(this T source)
        {
            // Reference equality, so two distinct objects whose Equals says they are equal are
            // still copied separately.
            return (T)Copy(source, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
        }

        private static object Copy(object source, Dictionary<object, object> copies)
        {
            if (source == null)
            {
                return null;
            }
            var type = source.GetType();
            // These are returned as they are. Delegates are shared, so their targets are shared
            // too.
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || source is Delegate)
            {
                return source;
            }
            // Value types are not tracked: each reaches here as its own boxed object.
            if (!type.IsValueType && copies.TryGetValue(source, out var done))
            {
                return done;
            }
            if (source is Array array)
            {
                var elementType = type.GetElementType();
                // Elements of these types are immutable, so a shallow Clone is already a deep
                // copy.
                if (elementType.IsPrimitive || elementType.IsEnum || elementType == typeof(string))
                {
                    var shallow = (Array)array.Clone();
                    copies[source] = shallow;
                    return shallow;
                }
                var lengths = new int[array.Rank];
                for (int d = 0; d < array.Rank; d++) lengths[d] = array.GetLength(d);
                var copyArray = Array.CreateInstance(elementType, lengths);
                // Registered before the elements are copied, so a cycle back to this array finds
                // the copy.
                copies[source] = copyArray;
                var index = new int[array.Rank];
                for (int i = 0; i < array.Length; i++)
                {
                    // Converts the flat i into one index per dimension, last dimension fastest.
                    // Example: lengths [2, 3] and i = 4 give [1, 1].
                    int rest = i;
                    for (int d = array.Rank - 1; d >= 0; d--)
                    {
                        index[d] = rest % lengths[d];
                        rest /= lengths[d];
                    }
                    copyArray.SetValue(Copy(array.GetValue(index), copies), index);
                }
                return copyArray;
            }
            // No constructor runs; every field is set from the source below.
            var copy = RuntimeHelpers.GetUninitializedObject(type);
            if (!type.IsValueType)
            {
                // Registered before the fields are copied, so a cycle back to this object ends
                // here.
                copies[source] = copy;
            }
            // DeclaredOnly on each type up the chain picks up the private fields of base classes,
            // which the derived type's GetFields does not return.
            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // For a value type, copy is boxed, so SetValue writes into that box and the
                    // filled value is returned.
                    field.SetValue(copy, Copy(field.GetValue(source), copies));
                }
            }
            return copy;
        }
    }
}

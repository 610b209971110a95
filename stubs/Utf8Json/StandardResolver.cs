// Stand-in for the Utf8Json library's standard resolvers: written from the callers in this
// product, not from the library's source.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Utf8Json.Resolvers
{
    /// <summary>
    /// The four standard ways of mapping objects: public members only or also non-public ones,
    /// each with or without null members.
    /// </summary>
    public sealed class StandardResolver : IJsonFormatterResolver
    {
        public static readonly IJsonFormatterResolver Default = new StandardResolver(false, false);
        public static readonly IJsonFormatterResolver ExcludeNull = new StandardResolver(false, true);
        public static readonly IJsonFormatterResolver AllowPrivate = new StandardResolver(true, false);
        public static readonly IJsonFormatterResolver AllowPrivateExcludeNull = new StandardResolver(true, true);

        private StandardResolver(bool allowPrivate, bool excludeNull)
        {
            var resolver = new DefaultJsonTypeInfoResolver();
            if (allowPrivate)
            {
                resolver.Modifiers.Add(AddNonPublicMembers);
            }
            // Enums are written and read as numbers here, since no string-enum converter is added;
            // Utf8Json's standard resolvers write enums as their names.
            Options = new JsonSerializerOptions
            {
                IncludeFields = true,
                DefaultIgnoreCondition = excludeNull ? JsonIgnoreCondition.WhenWritingNull : JsonIgnoreCondition.Never,
                TypeInfoResolver = resolver,
            };
            Options.MakeReadOnly();
        }

        public JsonSerializerOptions Options { get; }

        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static void AddNonPublicMembers(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object || info.Type.IsValueType)
            {
                return;
            }
            var type = info.Type;
            if (info.CreateObject == null && type.GetConstructor(Type.EmptyTypes) == null
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, Type.EmptyTypes) != null)
            {
                info.CreateObject = () => Activator.CreateInstance(type, nonPublic: true);
            }

            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(Declared))
                {
                    if (field.IsPublic || field.IsDefined(typeof(CompilerGeneratedAttribute)) || Has(info, field.Name))
                    {
                        continue;
                    }
                    var p = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                    p.Get = field.GetValue;
                    if (!field.IsInitOnly)
                    {
                        p.Set = field.SetValue;
                    }
                    info.Properties.Add(p);
                }
                foreach (var prop in t.GetProperties(Declared))
                {
                    if (prop.GetIndexParameters().Length > 0)
                    {
                        continue;
                    }
                    var existing = info.Properties.FirstOrDefault(p => p.Name == prop.Name);
                    var setter = prop.GetSetMethod(true);
                    var backing = t.GetField($"<{prop.Name}>k__BackingField", Declared);
                    Action<object, object> set = setter != null ? prop.SetValue : backing != null ? backing.SetValue : null;
                    if (existing != null)
                    {
                        // A public property with a private (or no) setter is read back too.
                        existing.Set ??= set;
                        continue;
                    }
                    var getter = prop.GetGetMethod(true);
                    if (getter == null || getter.IsPublic || set == null)
                    {
                        continue;
                    }
                    var np = info.CreateJsonPropertyInfo(prop.PropertyType, prop.Name);
                    np.Get = prop.GetValue;
                    np.Set = set;
                    info.Properties.Add(np);
                }
            }
        }

        private static bool Has(JsonTypeInfo info, string name) => info.Properties.Any(p => p.Name == name);
    }
}

using System.Collections.Generic;

namespace LORRAVIA.CommonCode.Themes
{
    /// <summary>
    /// One colour theme: a lookup of themed objects (icons, colours, pens, brushes, cursors,
    /// resource names) for each <see cref="ThemedControlType"/>, found by string key. The standard
    /// themes are the light and the dark one; each theme starts with a lookup for every type
    /// known when it is made.
    /// </summary>
    public class Theme
    {
        public static Theme LightTheme { get; } = new Theme("Light");
        public static Theme DarkTheme { get; } = new Theme("Dark");

        private readonly Dictionary<ThemedControlType, IStringKeyLookupProvider> lookups = new();

        public Theme(string name)
        {
            Name = name;
            foreach (var type in ThemedControlType.List())
            {
                lookups[type] = new StringObjectLookup();
            }
        }

        public string Name { get; }

        public static IEnumerable<Theme> List()
        {
            return new[] { LightTheme, DarkTheme };
        }

        /// <summary>
        /// Null when this theme holds no lookup for the type.
        /// </summary>
        public IStringKeyLookupProvider GetControlLookupProvider(ThemedControlType type)
        {
            return type != null && lookups.TryGetValue(type, out var provider) ? provider : null;
        }

        /// <summary>
        /// Sets the key's object, adding a lookup for a type this theme did not hold yet.
        /// </summary>
        public void AddToControlLookup(ThemedControlType type, string key, object value)
        {
            if (!lookups.TryGetValue(type, out var provider))
            {
                provider = new StringObjectLookup();
                lookups[type] = provider;
            }
            provider.lookup[key] = value;
        }
    }
}

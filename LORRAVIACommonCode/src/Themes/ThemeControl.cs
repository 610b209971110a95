/*
 * Holds process-wide theme state: the current theme, a set of known themes, and helpers that read
 * and write keyed objects in a theme's per-type lookups. Reads go through the current theme's
 * provider for a ThemedControlType. The Add and Update helpers write the same key into both the
 * light and the dark theme, using the light value when no dark one is given. ChangeTheme only
 * swaps the current theme and raises no notification here.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.CommonCode.Themes
{
    /// <summary>
    /// This singleton UI element provides a currently selected theme which holds relational BrushDict, penTheme, and Icon objects mapping (string keys to object values).
    /// </summary>
    public static class ThemeControl
    {
        /// <summary>
        /// Starts as the light theme; GetFromCurrentTheme, IsDarkMode and IsCurrentThemeDefault all
        /// read it.
        /// </summary>
        public static Theme currentTheme { get; private set; } = Theme.LightTheme;
        public static bool ThemeChanging { get; set; } = false;

        /// <summary>
        /// The initializer's two entries are cleared when the static constructor calls Initialize,
        /// so the set ends up holding what Theme.List returns.
        /// </summary>
        private static HashSet<Theme> allThemes { get; } = new HashSet<Theme> { Theme.LightTheme, Theme.DarkTheme };

        static ThemeControl()
        {
            Initialize();
        }

        public static void Initialize()
        {
            // Clearing first lets a repeated call rebuild the set from Theme.List instead of
            // adding to it.
            allThemes.Clear();
            foreach (var theme in Theme.List())
            {
                AddTheme(theme);
            }
        }

        public static void AddTheme(Theme theme)
        {
            if (allThemes.Contains(theme)) { return; }
            allThemes.Add(theme);
        }

        public static IList<Theme> GetAllThemes()
        {
            // Returns a copy, so callers cannot change the known set through it.
            return allThemes.ToList();
        }

        public static object GetFromCurrentTheme(ThemedControlType type, string key)
        {
            object obj = null;
            // A null current theme or a missing provider for the type yields false instead of
            // throwing, so these cases and a missing key all return null.
            bool didGot = currentTheme?.GetControlLookupProvider(type)?.lookup.TryGetValue(key, out obj) ?? false;

            return didGot ? obj : null;
        }


        public static Theme getLightTheme() { return Theme.LightTheme; }
        public static Theme getDarkTheme() { return Theme.DarkTheme; }

        public static bool IsDarkMode()
        {
            return currentTheme == Theme.DarkTheme;
        }

        public static bool IsCurrentThemeDefault()
        {
            return currentTheme == Theme.LightTheme;
        }

        public static void AddDarkLightObjectToLookup(ThemedControlType type, string key, object light_val, object dark_val)
        {
            // A null dark value reuses the light one, so the dark theme gets the key as well.
            if (dark_val == null) { dark_val = light_val; }

            getLightTheme().AddToControlLookup(type, key, light_val);
            getDarkTheme().AddToControlLookup(type, key, dark_val);
        }

        public static void UpdateDarkLightObjectInLookup(ThemedControlType type, string key, string default_val, string dark_val = "")
        {
            // Both null and empty dark values fall back to the default. A theme with no provider
            // for the type is skipped without error.
            if (string.IsNullOrEmpty(dark_val)) { dark_val = default_val; }

            var providr = getLightTheme().GetControlLookupProvider(type);
            if (providr != null)
            {
                // The indexer inserts the key if absent and overwrites it if present.
                providr.lookup[key] = default_val;
            }
            providr = getDarkTheme().GetControlLookupProvider(type);
            if (providr != null)
            {
                providr.lookup[key] = dark_val;
            }
        }

        public static void AddIcon(string key, string default_val, string dark_val = "")
        {
            // An empty dark value is replaced here before AddDarkLightObjectToLookup, which itself
            // only replaces null.
            AddDarkLightObjectToLookup(ThemedControlType.Icon, key, default_val, string.IsNullOrEmpty(dark_val) ? default_val : dark_val);
        }

        public static void AddIcon(Theme theme, string key, string val)
        {
            theme.AddToControlLookup(ThemedControlType.Icon, key, val);
        }

        public static void UpdateIcon(string key, string default_val, string dark_val = "")
        {
            UpdateDarkLightObjectInLookup(ThemedControlType.Icon, key, default_val, dark_val);
        }

        public static void UpdateIcon(Theme theme, string key, string val)
        {
            var providr = theme.GetControlLookupProvider(ThemedControlType.Icon);
            if (providr != null)
            {
                providr.lookup[key] = val;
            }
        }

        // Changes the current theme.
        public static void ChangeTheme(Theme newMode)
        {
            currentTheme = newMode;
        }
    }
}

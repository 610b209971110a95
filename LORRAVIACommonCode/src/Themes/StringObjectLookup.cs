using System.Collections.Generic;

namespace LORRAVIA.CommonCode.Themes
{
    /// <summary>
    /// Wraps one dictionary of themed objects for a single control type within a theme.
    /// </summary>
    public class StringObjectLookup : IStringKeyLookupProvider
    {
        public StringObjectLookup()
        {
            lookup = new Dictionary<string, object>();
        }

        // Directly holds an association of keys to brushes penThemes, and icons, which are added along with their themes.
        public IDictionary<string, object> lookup { get; }
    }
}

/*
 * Models an extensible set of lookup categories: eight built-in instances made in the static
 * constructor, plus any registered through CreateNew. All of them are kept in a shared list that
 * FromString searches by name, ignoring case. The constructor is protected, so CreateNew is the
 * public way to add a type, and it refuses names already present. Initialize resets the list to
 * the eight built-ins, which drops custom types made earlier.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.CommonCode.Themes
{
    /// <summary>
    /// Dictates the type for a themed element in the Lookup inside Theme. New custom types can be created,
    ///  but standard themes must add all groups.
    /// </summary>
    public class ThemedControlType
    {
        public string Name { get; }

        /// <summary>
        /// Shared registry searched by FromString; it is assigned in the static constructor before
        /// Initialize fills it.
        /// </summary>
        protected static List<ThemedControlType> AllTypes = null;

        public static ThemedControlType Icon { get; }
        public static ThemedControlType MediaColor { get; }
        public static ThemedControlType DrawingColor { get; }
        public static ThemedControlType MediaPen { get; }
        public static ThemedControlType DrawingPen { get; }
        public static ThemedControlType Brush { get; }
        public static ThemedControlType Cursor { get; }
        public static ThemedControlType ResourceName { get; }

        static ThemedControlType() {
            Icon = new ThemedControlType("Icon");
            MediaColor = new ThemedControlType("Color (media)");
            DrawingColor = new ThemedControlType("Color (drawing)");
            MediaPen = new ThemedControlType("Pen (media)");
            DrawingPen = new ThemedControlType("Pen (drawing)");
            Brush = new ThemedControlType("Brush");
            Cursor = new ThemedControlType("Cursor");
            ResourceName = new ThemedControlType("Resource name");

            // Must exist before Initialize runs, since Initialize clears and refills it.
            AllTypes = new List<ThemedControlType>();

            Initialize();
        }

        protected ThemedControlType(string name)
        {
            Name = name;
        }

        public static ThemedControlType CreateNew(string name)
        {
            // Returns null instead of a second instance when the name already exists in any letter
            // case; e.g. "icon" matches the built-in "Icon".
            if (FromString(name) == null)
            {
                var newControlType = new ThemedControlType(name);
                AllTypes.Add(newControlType);
                return newControlType;
            }
            return null;
        }

        public static void Initialize()
        {
            // Clearing removes custom types from the registry, so FromString no longer finds them.
            AllTypes.Clear();
            AllTypes.AddRange(new List<ThemedControlType> { Icon, MediaColor, DrawingColor, MediaPen, DrawingPen, Brush, Cursor, ResourceName });
        }

        public static IEnumerable<ThemedControlType> List()
        {
            // Returns the live list, not a copy, so later CreateNew or Initialize calls show
            // through.
            return AllTypes;
        }

        public static ThemedControlType FromString(string roleString)
        {
            // Returns null when nothing matches; e.g. "color (MEDIA)" finds MediaColor.
            return List().FirstOrDefault(r => string.Equals(r.Name, roleString, System.StringComparison.OrdinalIgnoreCase));
        }
    }
}

/*
 * Defines four shared ribbon item styles identified by display name, lists them in a fixed order
 * and looks one up by that name.
 */
namespace LORRAVIA.CommonCode.Ribbons
{

    public class RibbonItemStyle
    {
        public static RibbonItemStyle Default { get; } = new RibbonItemStyle("Default");
        public static RibbonItemStyle Large { get; } = new RibbonItemStyle("Large");
        public static RibbonItemStyle SmallWithText { get; } = new RibbonItemStyle("Small with text");
        public static RibbonItemStyle SmallWithoutText { get; } = new RibbonItemStyle("Small without text");

        /// <summary>
        /// Styles built with this public constructor are not yielded by List(), so FromString never
        /// returns them.
        /// </summary>
        public RibbonItemStyle(string name)
        {
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// Returns a list of available item roles.
        /// </summary>
        public static IEnumerable<RibbonItemStyle> List()
        {
            yield return Default;
            yield return Large;
            yield return SmallWithText;
            yield return SmallWithoutText;
        }

        /// <summary>
        /// Names match case-insensitively, so "large" yields Large; a name that matches none, or
        /// null, gives null.
        /// </summary>
        public static RibbonItemStyle? FromString(string roleString)
        {
            return List().FirstOrDefault(r => string.Equals(r.Name, roleString, StringComparison.OrdinalIgnoreCase));
        }
    }
}

/*
 * Builds display labels with an optional unit. "Depth" and "m" give "Depth (m)", or "Depth (m):"
 * with includeColon, while the wrapped form puts "(m)" on a new line. A blank unit leaves just the
 * name.
 */
namespace LORRAVIA.CommonCode
{
    public static class LabelHelper
    {
        public static string CreateLabelWithUnit(string name, string unit = null, bool includeColon = false)
        {
            string labelName = string.IsNullOrWhiteSpace(unit) ? name : string.Format("{0} ({1})", name, unit);
            return includeColon ? labelName + ":" : labelName;
        }
        public static string CreateLabelWithWrappedUnit(string name, string unit = null)
        {
            return !string.IsNullOrWhiteSpace(unit) ? string.Format("{0}\n({1})", name, unit) : name;
        }
    }
}

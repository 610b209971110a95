/*
 * Ribbon item adding no members, built through the base's parameterless constructor.
 */
using LORRAVIA.CommonCode.Ribbons;

namespace DipsWorkspaceContext
{
    public class RibbonReportingConventionUserControlItem : RibbonItemModel
    {
        public RibbonReportingConventionUserControlItem()
        {
        }
    }
}

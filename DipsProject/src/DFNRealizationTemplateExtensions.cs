/*
 * Extension methods that let P30 and P32 be called on a realization template directly, forwarding
 * each call unchanged to DFNRealizationTemplateOps.
 */
using DipsAPI;
using DipsAPI.DipsModel;

namespace DipsProject
{
    public static class DFNRealizationTemplateExtensions
    {
        public static int P30(this DFNRealizationTemplate dfn)
        {
            return DFNRealizationTemplateOps.P30(dfn);
        }

        public static double P32(this DFNRealizationTemplate dfn)
        { 
            return DFNRealizationTemplateOps.P32(dfn);
        }
    }
}

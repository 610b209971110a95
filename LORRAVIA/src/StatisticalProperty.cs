using System;

namespace LORRAVIA
{
    /* Marks classes in which any public properties should be automatically collected for
         * statistical processing
         */
    public class StatisticalProperty : System.Attribute
    {
        /// <summary>
        /// Marker only; it carries no data.
        /// </summary>
        public StatisticalProperty()
        {
        }
    }
}

/*
 * Adds a bar width setting, shown as "Bar Width", to the XY series options view model, and passes
 * the wrapped model unchanged to the base.
 */
using LORRAVIA.Charting;
using System.ComponentModel;

namespace DipsProject
{
    public class BarSeriesOptionsViewModel : XYSeriesOptionsViewModel
    {
        /// <summary>
        /// Defaults to 1.
        /// </summary>
        [DisplayName("Bar Width")]
        public double barWidth { get; set; } = 1;

        /// <summary>
        /// barWidth is kept on this view model rather than read from the model, so each instance
        /// starts at 1.
        /// </summary>
        public BarSeriesOptionsViewModel(XYSeriesOptions model) : base(model)
        {
        }
    }
}

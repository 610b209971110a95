/*
 * Defines the fixed set of failure-mode choices, each pairing an eFailureModeOption value with the
 * text shown for it. The constructor is protected, so outside code picks from the five static
 * instances instead of creating new ones.
 */
using DipsAPI;

namespace DipsProject.ViewModels
{
    public class FailureModeOptionVM : EnumViewModel<eFailureModeOption, FailureModeOptionVM>
    {
        protected FailureModeOptionVM(eFailureModeOption enumValue, string displayName) : base(enumValue, displayName) { }

        public static readonly FailureModeOptionVM PlanarSliding = new FailureModeOptionVM(eFailureModeOption.PlanarSliding, "Planar sliding");
        public static readonly FailureModeOptionVM PlanarSlidingNoLimits = new FailureModeOptionVM(eFailureModeOption.PlanarSlidingNoLimits, "Planar sliding (no limits)");
        public static readonly FailureModeOptionVM WedgeSliding = new FailureModeOptionVM(eFailureModeOption.WedgeSliding, "Wedge sliding");
        public static readonly FailureModeOptionVM FlexuralToppling = new FailureModeOptionVM(eFailureModeOption.FlexuralToppling, "Flexural toppling");
        public static readonly FailureModeOptionVM DirectToppling = new FailureModeOptionVM(eFailureModeOption.DirectToppling, "Direct toppling");

        /// <summary>
        /// Each instance is already of the wanted type, so conversion returns the instance itself.
        /// </summary>
        protected override FailureModeOptionVM convertToSelf() => this;
    }
}

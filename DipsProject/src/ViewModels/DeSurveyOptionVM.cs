/*
 * Defines the two de-survey choices as fixed instances, each pairing an enumeration value with the
 * text shown to the user.
 */
using DipsAPI;

namespace DipsProject.ViewModels
{
    public class DeSurveyOptionVM : EnumViewModel<eDeSurveryOption, DeSurveyOptionVM>
    {
        public static readonly DeSurveyOptionVM LinearAtSegmentEnds = new DeSurveyOptionVM(eDeSurveryOption.LinearAtSegmentEnds, "Linear, at segment ends");
        public static readonly DeSurveyOptionVM LinearAtMidPoints = new DeSurveyOptionVM(eDeSurveryOption.LinearAtMidPoints, "Linear, at mid-points");
        /// <summary>
        /// The constructor is protected, so outside code picks one of the static instances instead
        /// of creating new ones.
        /// </summary>
        protected DeSurveyOptionVM(eDeSurveryOption enumValue, string displayName) : base(enumValue, displayName)
        {
        }

        protected override DeSurveyOptionVM convertToSelf()
        {
            return this;
        }
    }
}

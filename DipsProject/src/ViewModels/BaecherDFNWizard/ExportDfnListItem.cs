/*
 * Immutable list entry that pairs a display name with a trackable DFN template. The constructor
 * stores both values exactly as passed and does not check the template reference for null.
 */
using DipsAPI.DipsModel;

namespace DipsProject.ViewModels.BaecherDFNWizard
{
    public sealed class ExportDfnListItem
    {
        public ExportDfnListItem(string displayName, LORRAVIA.CommonCode.ITrackableSetItem<DFNRealizationTemplate> trackableOrNull)
        {
            this.DisplayName = displayName;
            this.TrackableOrNull = trackableOrNull;
        }

        public string DisplayName
        {
            get;
        }

        public LORRAVIA.CommonCode.ITrackableSetItem<DFNRealizationTemplate> TrackableOrNull
        {
            get;
        }
    }
}

using DipsData.FeatureAnalysis;

namespace DipsProject.ViewModels.EntityViewModels
{
    /// <summary>Ref. version of the fold. Stores additional ID info for communication with the View.</summary>
    public class FoldWithID : Fold
    {
        /// <summary>
        /// The ID is kept next to the fold so the view can match this fold to its own display
        /// items.
        /// </summary>
        public FoldWithID(string id, IPoleWindow foldWindow) : base(foldWindow)
            => ID = id;

        public string ID { get; set; }
    }
}

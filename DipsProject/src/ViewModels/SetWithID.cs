/*
 * A set built from a pole window that also carries a settable string ID.
 */
using DipsData.FeatureAnalysis;

namespace DipsProject.ViewModels
{
    public class SetWithID : Set
    {
        public SetWithID(string id, IPoleWindow window) : base(window)
        {
            this.ID = id;
        }

        public string ID { get; set; }

    }
}

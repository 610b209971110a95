using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;

namespace DipsProject
{
    /// <summary>
    /// Features that are gated by the FeatureGate.
    /// </summary>
    /// <remarks>
    /// Features are defined by a unique string identifier/key.
    /// </remarks>
    public static class DipsFeatureGateFeatures
    {
        /// <summary>
        /// The string key is what identifies a feature, so renaming a field leaves the feature
        /// unchanged, while editing the key makes it a different feature.
        /// </summary>
        public static readonly FeatureGateFeature AutomaticClusterAnalysis =
            FeatureGateFeature.Define("Dips.AutomaticClusterAnalysis");
        public static readonly FeatureGateFeature DfnWizards = FeatureGateFeature.Define("Dips.DfnWizards");
        public static readonly FeatureGateFeature DfnExport = FeatureGateFeature.Define("Dips.DfnExport");
    }
}

/*
 * Says whether a feature is allowed and gives the message to show when it is denied.
 */
namespace LORRAVIA.CommonCode
{
    public interface IFeatureGate
    {
        bool IsAllowed(FeatureGateFeature feature);
        string GetDenialMessage(FeatureGateFeature feature);
    }
}

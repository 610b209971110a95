using CommunityToolkit.Mvvm.Messaging;
using LORRAVIA.CommonCode;

namespace DipsProject;

/// <summary>
/// Shared helper for invoking licensed actions from WPF view models.
/// Sends <see cref="FeatureGateRequestMessage"/>; the host answers with <see cref="IFeatureGate"/>.
/// </summary>
public static class FeatureGateUi
{
    public static bool IsAllowed(FeatureGateFeature feature)
    {
        // The gate is requested anew on each call, so the host must have a responder registered
        // for FeatureGateRequestMessage.
        var gate = WeakReferenceMessenger.Default.Send<FeatureGateRequestMessage>().Response;
        return gate.IsAllowed(feature);
    }

    /// <summary>Returns true if the action is blocked (caller should not proceed).</summary>
    public static bool TryNotifyBlocked(IDialogLauncher dialogLauncher, string dialogTitle, FeatureGateFeature feature)
    {
        var gate = WeakReferenceMessenger.Default.Send<FeatureGateRequestMessage>().Response;
        if (gate.IsAllowed(feature))
        {
            return false;
        }

        // A null denial message falls back to a generic text. Note that true here means blocked.
        var message = gate.GetDenialMessage(feature) ?? "This action is not available.";
        dialogLauncher.ShowErrorMessageBox(dialogTitle, message);
        return true;
    }
}

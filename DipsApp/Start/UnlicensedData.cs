// A plain stand-in for the licence service's data: this build has no licence server, so it
// answers as an unpaid trial whose maintenance has expired (no updates are offered), and its web
// addresses point at this machine. Its feature gate, like a licence server that grants nothing,
// refuses every licensed feature.
using LORRAVIA.CommonCode;

namespace DipsApp;

public sealed class UnlicensedData : ILicenseData
{
   public static UnlicensedData Instance { get; } = new();

   public bool isMplusExpired => true;
   public bool isTrialLicense => true;
   public DateTime mPlusExpiryDate => DateTime.MinValue;
   public string programName => "Dips";
   public string programNameWebUpdate => "Dips";
   public string webUpdatesURL => "http://127.0.0.1/";
   public string webUpdatesMPlusExpiredUrl => "http://127.0.0.1/";
}

public sealed class UnlicensedFeatureGate : IFeatureGate
{
   public static UnlicensedFeatureGate Instance { get; } = new();

   public bool IsAllowed(FeatureGateFeature feature) => false;

   public string GetDenialMessage(FeatureGateFeature feature) => "This feature is not included in your licence.";
}

/*
 * Persists per-user tracking preferences and ties two of them to an install fingerprint. Each
 * static entry point reloads the stored preferences through LoadOrCreate and compares a stored
 * fingerprint with EnsureInstallFingerprint. The fingerprint comes from a marker file beside the
 * executable, or from a registry install date, or from the base directory. Because the stored
 * fingerprints start empty and a computed fingerprint is never empty, the notice shows and the
 * default opt-in applies on first run. MarkAutomaticClusterAnalysisTrackingNoticeShown records
 * both fingerprints, so a later restore for the same fingerprint does nothing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using AppAPI;
using CommunityToolkit.Mvvm.Messaging;
using LORRAVIA.CommonCode;

namespace DipsProject
{
    [DataContract]
    public class DipsApplicationPreferences : LORRAVIA.CommonCode.Preferences<DipsApplicationPreferences>
    {
        /// <summary>
        /// Resolved against AppContext.BaseDirectory by InstallMarkerPath, so each install
        /// directory has its own marker.
        /// </summary>
        private const string InstallMarkerFileName = "DipsTrackingNotice.install";
        private const string DipsUninstallDisplayNamePrefix = "Dips";
        /// <summary>
        /// This is looked up under both LocalMachine and CurrentUser by TryGetDipsInstallDate.
        /// </summary>
        private const string DipsRegistryProgramPath = @"Software\Dallatix\Dips 9.0";

        [DataMember]
        public bool AllowAutomaticClusterAnalysisUsageTracking { get; set; } = true;

        /// <summary>
        /// An empty value never equals a fingerprint, so
        /// ShouldShowAutomaticClusterAnalysisTrackingNotice returns true until a fingerprint is
        /// recorded.
        /// </summary>
        [DataMember]
        public string LastShownAutomaticClusterAnalysisTrackingNoticeInstallFingerprint { get; set; } = string.Empty;

        [DataMember]
        public string LastAppliedDefaultTrackingOptInInstallFingerprint { get; set; } = string.Empty;

        [SuppressMessage("Style", "IDE0290:Use primary constructor")]
        public DipsApplicationPreferences(ISystemInformation systemInformation)
            : base(systemInformation, "DipsApplicationPreferences.txt")
        {
        }

        /// <summary>
        /// Only these three properties are copied, so any new DataMember property must be added
        /// here too. A null argument leaves the current values unchanged.
        /// </summary>
        protected override void copyProperties(DipsApplicationPreferences other)
        {
            if (other != null)
            {
                AllowAutomaticClusterAnalysisUsageTracking = other.AllowAutomaticClusterAnalysisUsageTracking;
                LastShownAutomaticClusterAnalysisTrackingNoticeInstallFingerprint = other.LastShownAutomaticClusterAnalysisTrackingNoticeInstallFingerprint;
                LastAppliedDefaultTrackingOptInInstallFingerprint = other.LastAppliedDefaultTrackingOptInInstallFingerprint;
            }
        }

        public static DipsApplicationPreferences LoadOrCreate()
        {
            // The system information comes from whichever recipient answers this request on the
            // default messenger.
            ISystemInformation sysInfo = WeakReferenceMessenger.Default.Send(new SystemInformationRequestMessage()).Response;
            DipsApplicationPreferences preferences = new DipsApplicationPreferences(sysInfo);

            // With no stored file, the initializer defaults stand: tracking enabled and empty
            // fingerprints.
            if (preferences.PreferencesExist())
                preferences.LoadPreferences();

            return preferences;
        }

        public static bool ShouldShowAutomaticClusterAnalysisTrackingNotice()
        {
            DipsApplicationPreferences preferences = LoadOrCreate();
            string fingerprint = EnsureInstallFingerprint();
            // This is an ordinal, case-sensitive comparison. For example, a stored empty string
            // against a fingerprint gives true.
            return !string.Equals(preferences.LastShownAutomaticClusterAnalysisTrackingNoticeInstallFingerprint, fingerprint, StringComparison.Ordinal);
        }

        /// <summary>
        /// Once per install fingerprint, turns usage tracking back on (its default) and records that fingerprint.
        /// </summary>
        public static void RestoreDefaultAutomaticClusterAnalysisUsageTrackingIfNeeded()
        {
            DipsApplicationPreferences preferences = LoadOrCreate();
            string fingerprint = EnsureInstallFingerprint();
            if (string.Equals(preferences.LastAppliedDefaultTrackingOptInInstallFingerprint, fingerprint, StringComparison.Ordinal))
                return;

            // MarkAutomaticClusterAnalysisTrackingNoticeShown also records this fingerprint, so
            // once the notice is marked, a later call returns early and keeps any change made to
            // the flag.
            preferences.AllowAutomaticClusterAnalysisUsageTracking = true;
            preferences.LastAppliedDefaultTrackingOptInInstallFingerprint = fingerprint;
            preferences.SavePreferences();
        }

        public static void MarkAutomaticClusterAnalysisTrackingNoticeShown()
        {
            DipsApplicationPreferences preferences = LoadOrCreate();
            string fingerprint = EnsureInstallFingerprint();
            preferences.LastShownAutomaticClusterAnalysisTrackingNoticeInstallFingerprint = fingerprint;
            preferences.LastAppliedDefaultTrackingOptInInstallFingerprint = fingerprint;
            preferences.SavePreferences();
        }

        /// <summary>
        /// Marker file beside the executable; a new GUID is written to it when it is missing or empty.
        /// If the marker cannot be read or created, falls back to the registry install date.
        /// </summary>
        private static string InstallMarkerPath => System.IO.Path.Combine(AppContext.BaseDirectory, InstallMarkerFileName);

        /// <summary>
        /// This is the read-only lookup, which never creates the marker. The sources are tried in
        /// order: marker text, registry install date, then the base directory prefixed with "dev:".
        /// </summary>
        private static string PeekInstallFingerprint()
        {
            try
            {
                if (System.IO.File.Exists(InstallMarkerPath))
                {
                    string marker = System.IO.File.ReadAllText(InstallMarkerPath).Trim();
                    if (!string.IsNullOrEmpty(marker))
                        return marker;
                }
            }
            catch (Exception)
            {
            }

            string installDate = TryGetDipsInstallDate();
            if (!string.IsNullOrEmpty(installDate))
                return "installdate:" + installDate;

            // Trimming trailing separators keeps the value the same whether or not BaseDirectory
            // ends with a slash.
            return "dev:" + AppContext.BaseDirectory.TrimEnd(
                System.IO.Path.DirectorySeparatorChar,
                System.IO.Path.AltDirectorySeparatorChar);
        }

        private static string EnsureInstallFingerprint()
        {
            try
            {
                if (System.IO.File.Exists(InstallMarkerPath))
                {
                    string marker = System.IO.File.ReadAllText(InstallMarkerPath).Trim();
                    if (!string.IsNullOrEmpty(marker))
                        return marker;
                }

                // The "N" format gives 32 hex digits with no hyphens.
                string fingerprint = Guid.NewGuid().ToString("N");
                System.IO.File.WriteAllText(InstallMarkerPath, fingerprint);
                return fingerprint;
            }
            catch (Exception)
            {
            }

            // If the marker could not be written, the fingerprint comes from the registry or
            // directory instead. Those values stay the same between runs, so no marker file is
            // needed to match.
            return PeekInstallFingerprint();
        }

        private static string TryGetDipsInstallDate()
        {
            // The ?? operator moves on only when the result is null. An empty value from
            // LocalMachine skips CurrentUser but then fails the check below and falls through to
            // the uninstall scan.
            string fromPath = TryReadInstallDateFromKey(Microsoft.Win32.Registry.LocalMachine, DipsRegistryProgramPath)
                              ?? TryReadInstallDateFromKey(Microsoft.Win32.Registry.CurrentUser, DipsRegistryProgramPath);
            if (!string.IsNullOrEmpty(fromPath))
                return fromPath;

            // The scan order is 64-bit LocalMachine, then 32-bit LocalMachine, then CurrentUser's
            // default view, and the first non-null date wins.
            return TryReadInstallDateFromUninstall(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64)
                   ?? TryReadInstallDateFromUninstall(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32)
                   ?? TryReadInstallDateFromUninstall(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Default);
        }

        private static string TryReadInstallDateFromKey(Microsoft.Win32.RegistryKey root, string path)
        {
            try
            {
                using Microsoft.Win32.RegistryKey key = root.OpenSubKey(path);
                // InstallDateTime is read only when InstallDate is absent. ToString turns a
                // numeric value into decimal text.
                object value = key?.GetValue("InstallDate") ?? key?.GetValue("InstallDateTime");
                return value?.ToString();
            }
            catch
            {
                // Any registry failure, such as denied access, yields null so the caller tries the
                // next source.
                return null;
            }
        }

        private static string TryReadInstallDateFromUninstall(Microsoft.Win32.RegistryHive hive, Microsoft.Win32.RegistryView view)
        {
            try
            {
                using Microsoft.Win32.RegistryKey baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(hive, view);
                using Microsoft.Win32.RegistryKey uninstall = baseKey.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
                if (uninstall == null)
                    return null;

                // The first entry that passes the name checks and has an InstallDate supplies the
                // result.
                foreach (string subName in uninstall.GetSubKeyNames())
                {
                    using Microsoft.Win32.RegistryKey child = uninstall.OpenSubKey(subName);
                    if (child == null)
                        continue;

                    string displayName = child.GetValue("DisplayName") as string;
                    // The prefix match ignores case, so both "Dips" and "DIPS" qualify.
                    if (string.IsNullOrEmpty(displayName) ||
                        !displayName.StartsWith(DipsUninstallDisplayNamePrefix, StringComparison.OrdinalIgnoreCase))
                        continue;

                    // Skip entries that name version 8 but not version 9.
                    if (displayName.Contains("8.", StringComparison.Ordinal) && displayName.Contains("9.", StringComparison.Ordinal) == false)
                        continue;

                    object installDate = child.GetValue("InstallDate");
                    if (installDate != null)
                        return installDate.ToString();
                }
            }
            catch
            {
                return null;
            }

            // Reached when no uninstall entry matched or none had an InstallDate.
            return null;
        }
    }
}

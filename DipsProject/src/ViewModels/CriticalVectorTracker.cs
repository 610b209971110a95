/*
 * Decides, for the failure mode chosen in the kinematic analysis settings, whether a pole or an
 * intersection falls inside a critical zone, and keeps the critical-vector computations behind it
 * current. Checker objects are rebuilt from slope dip, dip direction, friction angle and lateral
 * limits whenever the settings change. Trackers on the settings, enable, highlight, weighting,
 * pole provider and intersection provider values call handlers that refresh visual flags and, when
 * the mode's results are dirty, go through ScheduleUpdate. Three flags make sure only one
 * background computation runs at a time, and a request that arrives meanwhile is replayed once it
 * finishes. Listeners learn of each change through CriticalStatusChanged.
 */
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsComputeFlow.Data;
using DipsComputeFlow.Stereonet;
using DipsData.BearingData;
using DipsData.IntersectionData;
using DipsData.KinematicAnalysis;
using LORRAVIA.CommonCode;
using System;
using System.ComponentModel;
using static DipsComputeFlow.Stereonet.ComputeKinematicAnalysis;
using KinematicAnalysisSettings = DipsAPI.KinematicAnalysisSettings;
using TrendPlunge = DipsData.BearingData.TrendPlunge;

namespace DipsProject.ViewModels
{
    /// <summary>
    /// Encapsulates kinematic analysis tracking and critical zone determination
    /// </summary>
    public partial class CriticalVectorTracker : IDisposable
    {
        /// <summary>
        /// Set through SetIsBeingEdited; while true, the highlight and visual-indication properties
        /// report false even when kinematic analysis is on.
        /// </summary>
        private bool isBeingEdited;

        // The computation class for computing critical vectors
        public readonly ComputeCriticalVectors computeCriticalVectors;

        // Dynamic values from 'Settings' tab
        private readonly DynamicValue<KinematicAnalysisSettings> settingsDV;
        /// <summary>
        /// Read by HighlightCriticalVectorsEnabled; its tracker only triggers a UI refresh, never a
        /// recomputation.
        /// </summary>
        private readonly DynamicValue<bool> highlightCriticalVectorsDV;
        /// <summary>
        /// Gate for every query and handler: when false, zone checks return false and no
        /// computation is scheduled.
        /// </summary>
        private readonly DynamicValue<bool> isKAEnabledDV;

        // Dynamic value trackers to control visual indication and re-computation
        private readonly DynamicValueTracker<PlanarResults> planarResultsDVT;
        private readonly DynamicValueTracker<IntersectionResults> intersectionResultsDVT;
        private readonly DynamicValueTracker<KinematicAnalysisSettings> settingsDVT;
        private readonly DynamicValueTracker<bool> highlightCriticalVectorsDVT;
        private readonly DynamicValueTracker<bool> isKAEnabledDVT;
        /// <summary>
        /// Weighting, pole provider and intersection provider are only observed through these
        /// trackers; their values are never read here.
        /// </summary>
        private readonly DynamicValueTracker<bool> weightedDVT;
        private readonly DynamicValueTracker<IPolesProvider> polesProviderDVT;
        private readonly DynamicValueTracker<IIntersectionsProvider<Planar>> intersectionsProviderDVT;

        // Critical zone checkers for each failure mode
        private PlanarSlidingKinematicAnalysis planarSlidingKA;
        /// <summary>
        /// Same kind of checker as planarSlidingKA but built with lateral limits of pi/2 (90
        /// degrees); used for the PlanarSlidingNoLimits mode.
        /// </summary>
        private PlanarSlidingKinematicAnalysis planarSlidingNoLimitsKA;
        private FlexuralTopplingKinematicAnalysis flexuralTopplingKA;
        /// <summary>
        /// Serves both zone queries: its base sliding and base toppling checks test poles, its
        /// direct and oblique toppling checks test intersections.
        /// </summary>
        private DirectTopplingKinematicAnalysis<Planar> directTopplingKA;
        private WedgeSlidingKinematicAnalysis<Planar> wedgeSlidingKA;

        // Visual indication flags
        private bool shouldVisuallyIndicateCriticalPoles;
        /// <summary>
        /// Mode-based part of the visual indication; the public properties also require analysis
        /// enabled and no edit in progress.
        /// </summary>
        private bool shouldVisuallyIndicateCriticalIntersections;

        // State tracking for computations
        private bool isComputationInProgress = false;
        /// <summary>
        /// Set when an update is requested while one is scheduled or a computation is running; it
        /// is consumed once, so several requests in that window collapse into a single follow-up
        /// update.
        /// </summary>
        private bool needsRecomputation = false;
        /// <summary>
        /// True only for the synchronous span of ExecuteScheduledUpdate; makes a ScheduleUpdate
        /// re-entered from an event listener during that span defer instead of nesting.
        /// </summary>
        private bool updateScheduled = false;
        #region Constructor and Initialization

        /// <summary>
        /// The settings, highlight and enable values are kept for direct reads; the weighting and
        /// provider values are only wrapped in trackers.
        /// </summary>
        public CriticalVectorTracker(
            DynamicValue<KinematicAnalysisSettings> settingsDV,
            ComputeCriticalVectors computeCriticalVectors,
            DynamicValue<bool> highlightCriticalVectorsDV,
            DynamicValue<bool> isKAEnabledDV,
            DynamicValue<bool> weightedDV,
            DynamicValue<IPolesProvider> polesProviderDV,
            DynamicValue<IIntersectionsProvider<Planar>> intersectionsProviderDV)
        {
            this.settingsDV = settingsDV;
            this.highlightCriticalVectorsDV = highlightCriticalVectorsDV;
            this.isKAEnabledDV = isKAEnabledDV;
            this.computeCriticalVectors = computeCriticalVectors;

            // Initialize critical zone checkers
            UpdateCriticalZoneCheckers(settingsDV.Value);

            // Set up trackers for dependency monitoring
            settingsDVT = new DynamicValueTracker<KinematicAnalysisSettings>(settingsDV,
                newSettings => OnSettingsChanged(newSettings));

            isKAEnabledDVT = new DynamicValueTracker<bool>(isKAEnabledDV,
                enabled => OnIsKAEnabledChanged(enabled));

            highlightCriticalVectorsDVT = new DynamicValueTracker<bool>(highlightCriticalVectorsDV,
                _ => OnDisplaySettingChanged());

            weightedDVT = new DynamicValueTracker<bool>(weightedDV,
                _ => OnWeightingChanged());

            polesProviderDVT = new DynamicValueTracker<IPolesProvider>(polesProviderDV,
                _ => OnPolesProviderChanged());

            intersectionsProviderDVT = new DynamicValueTracker<IIntersectionsProvider<Planar>>(intersectionsProviderDV,
                _ => OnIntersectionsProviderChanged());

            // Initialize visual indication flags
            UpdateVisualIndicationFlags();
        }
        #endregion

        #region Major Status Changes

        // Event for status changes
        public event Action CriticalStatusChanged;

        /// <summary>
        /// The flag changes what the highlight properties return, so listeners are told at once; no
        /// recomputation is involved.
        /// </summary>
        public void SetIsBeingEdited(bool editing)
        {
            isBeingEdited = editing;
            
            CriticalStatusChanged?.Invoke();
        }

        /// <summary>
        /// Raises the status changed event which triggers UI updates
        /// </summary>
        private void RaiseCriticalStatusChanged()
        {
            CriticalStatusChanged?.Invoke();
        }
        #endregion

        #region Critical Detection Methods

        /// <summary>
        /// Determines if a planar pole falls within the critical zone for the current failure mode
        /// </summary>
        public bool IsPoleInCriticalZone(Planar pole)
        {
            // A null pole or disabled analysis yields false before the failure mode is consulted.
            if (pole == null || !isKAEnabledDV.Value)
                return false;

            switch (settingsDV.Value.FailureModeOption)
            {
                case eFailureModeOption.PlanarSliding:
                    return planarSlidingKA.PlanarSliding.IsPoleInsideCritical(pole);

                // Same test as planar sliding, but against the checker built with pi/2 lateral
                // limits.
                case eFailureModeOption.PlanarSlidingNoLimits:
                    return planarSlidingNoLimitsKA.PlanarSliding.IsPoleInsideCritical(pole);

                case eFailureModeOption.FlexuralToppling:
                    return flexuralTopplingKA.FlexuralToppling.IsPoleInsideCritical(pole);

                // A pole is critical if either base mechanism flags it; this answers queries even
                // though UpdateVisualIndicationFlags turns pole indication off in this mode.
                case eFailureModeOption.DirectToppling:
                    return directTopplingKA.BaseSliding.IsPoleInsideCritical(pole) ||
                           directTopplingKA.BaseToppling.IsPoleInsideCritical(pole);

                // Wedge sliding and any other mode have no pole test, so poles are never critical
                // there.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Determines if an intersection falls within the critical zone for the current failure mode
        /// </summary>
        public bool IsIntersectionInCriticalZone(TrendPlunge intersection)
        {
            // Convert to Intersection<Planar> - this is what the kinematic analysis classes expect
            var planarIntersection = intersection as Intersection<Planar>;

            // The as-cast yields null for any TrendPlunge that is not an Intersection<Planar>, and
            // such values are never reported critical.
            if (!isKAEnabledDV.Value || planarIntersection == null)
                return false;

            switch (settingsDV.Value.FailureModeOption)
            {
                // An intersection counts if either the single-joint or the both-joints sliding
                // check flags it.
                case eFailureModeOption.WedgeSliding:
                    return wedgeSlidingKA.WedgeSlidingSingleJoint.IsIntersectionInsideCritical(planarIntersection) ||
                           wedgeSlidingKA.WedgeSlidingBothJoints.IsIntersectionInsideCritical(planarIntersection);

                // Direct toppling tests intersections against both its direct and oblique zones,
                // alongside the pole tests in IsPoleInCriticalZone.
                case eFailureModeOption.DirectToppling:
                    return directTopplingKA.DirectToppling.IsIntersectionInsideCritical(planarIntersection) ||
                           directTopplingKA.ObliqueToppling.IsIntersectionInsideCritical(planarIntersection);

                // Planar sliding, its no-limits variant and flexural toppling have no intersection
                // test.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns whether poles should be visually highlighted
        /// </summary>
        public bool ShouldVisuallyIndicateCriticalPoles =>
            isKAEnabledDV.Value && shouldVisuallyIndicateCriticalPoles && !isBeingEdited;

        /// <summary>
        /// Returns whether intersections should be visually highlighted
        /// </summary>
        public bool ShouldVisuallyIndicateCriticalIntersections =>
            isKAEnabledDV.Value && shouldVisuallyIndicateCriticalIntersections && !isBeingEdited;

        #endregion

        #region Properties

        /// <summary>
        /// Whether highlight critical vectors is enabled
        /// </summary>
        public bool HighlightCriticalVectorsEnabled =>
            highlightCriticalVectorsDV.Value && !isBeingEdited;

        /// <summary>
        /// Whether kinematic analysis is enabled
        /// </summary>
        public bool IsKinematicAnalysisEnabled => isKAEnabledDV.Value;

        /// <summary>
        /// Get the computed planar results
        /// </summary>
        public PlanarResults PlanarResults => computeCriticalVectors.PlanarKATask.Value;

        /// <summary>
        /// Get the computed intersection results
        /// </summary>
        public IntersectionResults IntersectionResults => computeCriticalVectors.IntersectionKATask.Value;

        #endregion

        #region Event Handlers

        /// <summary>
        /// Checkers are rebuilt before flags and listeners run, so any CriticalStatusChanged
        /// handler queries zones for the new slope and friction values.
        /// </summary>
        private void OnSettingsChanged(KinematicAnalysisSettings newSettings)
        {
            // Update critical zone checkers
            UpdateCriticalZoneCheckers(newSettings);

            // Update visual flags
            UpdateVisualIndicationFlags();

            // Check if we need recomputation
            if (IsKinematicAnalysisEnabled && NeedsComputation())
            {
                // Listeners are notified first so the zone display refreshes at once; results of
                // the scheduled computation arrive later with another notification.
                RaiseCriticalStatusChanged();
                ScheduleUpdate();
            }
            else
            {
                RaiseCriticalStatusChanged();
            }
        }

        /// <summary>
        /// Turning analysis off clears both visual flags and only notifies; turning it on schedules
        /// work only if the current mode's results are dirty.
        /// </summary>
        private void OnIsKAEnabledChanged(bool enabled)
        {
            // Update visual flags
            UpdateVisualIndicationFlags();

            // Handle enable/disable
            if (enabled && NeedsComputation())
            {
                // No notification here: the scheduled update raises it, either directly or when
                // the background computation completes.
                ScheduleUpdate();
            }
            else
            {
                RaiseCriticalStatusChanged();
            }
        }

        /// <summary>
        /// Highlight changes need no computation; when analysis is off nothing is raised.
        /// </summary>
        private void OnDisplaySettingChanged()
        {
            // Just need to refresh UI for highlight critical vectors
            if (IsKinematicAnalysisEnabled)
            {
                RaiseCriticalStatusChanged();
            }
        }

        private void UpdateCriticalZoneCheckers(KinematicAnalysisSettings settings)
        {
            // All four angles are handed to the checkers in radians.
            double slopeDip = settings.SlopeDip.AngleRadians;
            double slopeDipDirection = settings.SlopeDipDirection.AngleRadians;
            double frictionAngle = settings.FrictionAngle.AngleRadians;
            double lateralLimits = settings.LateralLimits.AngleRadians;

            // Every checker is replaced, not only the one for the current mode, so the zone
            // queries stay consistent after a later mode switch without another rebuild.
            planarSlidingKA = new PlanarSlidingKinematicAnalysis(slopeDip, slopeDipDirection, frictionAngle, lateralLimits);
            planarSlidingNoLimitsKA = new PlanarSlidingKinematicAnalysis(slopeDip, slopeDipDirection, frictionAngle, Math.PI / 2);
            flexuralTopplingKA = new FlexuralTopplingKinematicAnalysis(slopeDip, slopeDipDirection, frictionAngle, lateralLimits);
            directTopplingKA = new DirectTopplingKinematicAnalysis<Planar>(slopeDip, slopeDipDirection, frictionAngle, lateralLimits);
            wedgeSlidingKA = new WedgeSlidingKinematicAnalysis<Planar>(slopeDip, slopeDipDirection, frictionAngle, lateralLimits);
        }

        #region Recomputation

        /// <summary>
        /// Unlike the provider handlers, this one does not filter by failure mode; only the enable
        /// state and dirtiness decide whether to recompute.
        /// </summary>
        private void OnWeightingChanged()
        {
            // Handle weighting changed
            if (!IsKinematicAnalysisEnabled)
                return;

            if (NeedsComputation())
            {
                ScheduleUpdate();
            }
        }

        private void OnPolesProviderChanged()
        {
            // Handle pole filter changes
            if (!IsKinematicAnalysisEnabled)
                return;

            // Check if current failure mode needs planar computations
            switch (settingsDV.Value.FailureModeOption)
            {
                // Only the modes that read pole results react to pole provider changes; wedge
                // sliding ignores them.
                case eFailureModeOption.PlanarSliding:
                case eFailureModeOption.PlanarSlidingNoLimits:
                case eFailureModeOption.FlexuralToppling:
                case eFailureModeOption.DirectToppling:
                    if (NeedsComputation())
                    {
                        ScheduleUpdate();
                    }
                    break;
            }
        }

        private void OnIntersectionsProviderChanged()
        {
            // Handle intersection provider changes
            if (!IsKinematicAnalysisEnabled)
                return;

            // Check if current failure mode needs intersection computations
            switch (settingsDV.Value.FailureModeOption)
            {
                // Only the modes that read intersection results react; planar sliding, its
                // no-limits variant and flexural toppling ignore intersection changes.
                case eFailureModeOption.WedgeSliding:
                case eFailureModeOption.DirectToppling:
                    if (NeedsComputation())
                    {
                        ScheduleUpdate();
                    }
                    break;
            }
        }

        /// <summary>
        /// Schedules an update to avoid race conditions with dependent values and our own computation.
        /// This method ensures we don't trigger multiple completion-based computations simultaneously.
        /// </summary>
        private void ScheduleUpdate()
        {
            // If an update is already scheduled or computation is in progress, return
            if (updateScheduled || isComputationInProgress)
            {
                // Remember that we need computation
                needsRecomputation = true;
                return;
            }

            // Raised before executing, so a ScheduleUpdate re-entered from a listener during
            // execution only records needsRecomputation.
            updateScheduled = true;

            // Execute immediately - we'll handle queuing if needed
            ExecuteScheduledUpdate();
        }

        /// <summary>
        /// Executes the scheduled update
        /// </summary>
        private void ExecuteScheduledUpdate()
        {
            // Runs synchronously on the caller's thread; only TriggerComputation moves the
            // computation onto a background worker.
            try
            {
                // Update visual indication flags
                UpdateVisualIndicationFlags();

                // Skip if KA not enabled
                if (!isKAEnabledDV.Value)
                {
                    // The flags were just cleared by UpdateVisualIndicationFlags, so listeners see
                    // highlighting switched off.
                    RaiseCriticalStatusChanged();
                    return;
                }

                // Schedule computation
                if (NeedsComputation())
                {
                    // Dirtiness is rechecked here because results may have been computed since the
                    // handler that asked for this update.
                    TriggerComputation();
                }
                else
                {
                    // Just update UI
                    RaiseCriticalStatusChanged();
                }
            }
            finally
            {
                // Clear update scheduled flag
                updateScheduled = false;

                // If we need another computation, schedule it
                if (needsRecomputation)
                {
                    // Trace: a listener re-enters ScheduleUpdate during this method and sets
                    // needsRecomputation; if a worker was started, this replay finds
                    // isComputationInProgress true, sets the flag again and returns, leaving the
                    // completion handler to replay after the worker finishes.
                    needsRecomputation = false;
                    ScheduleUpdate();
                }
            }
        }
        #endregion

        #region Some Flag-Setting shortcuts

        /// <summary>
        /// Poles are marked for highlighting only in the planar sliding modes and flexural
        /// toppling, intersections only in wedge sliding and direct toppling; disabled analysis
        /// clears both.
        /// </summary>
        private void UpdateVisualIndicationFlags()
        {
            if (!isKAEnabledDV.Value)
            {
                shouldVisuallyIndicateCriticalPoles = false;
                shouldVisuallyIndicateCriticalIntersections = false;
                return;
            }

            switch (settingsDV.Value.FailureModeOption)
            {
                case eFailureModeOption.PlanarSliding:
                case eFailureModeOption.PlanarSlidingNoLimits:
                case eFailureModeOption.FlexuralToppling:
                    shouldVisuallyIndicateCriticalPoles = true;
                    break;
                case eFailureModeOption.DirectToppling:
                    shouldVisuallyIndicateCriticalPoles = false;
                    break;
                case eFailureModeOption.WedgeSliding:
                    shouldVisuallyIndicateCriticalPoles = false;
                    break;
                default:
                    shouldVisuallyIndicateCriticalPoles = false;
                    break;
            }

            switch (settingsDV.Value.FailureModeOption)
            {
                case eFailureModeOption.PlanarSliding:
                case eFailureModeOption.PlanarSlidingNoLimits:
                case eFailureModeOption.FlexuralToppling:
                    shouldVisuallyIndicateCriticalIntersections = false;
                    break;
                case eFailureModeOption.WedgeSliding:
                    shouldVisuallyIndicateCriticalIntersections = true;
                    break;
                case eFailureModeOption.DirectToppling:
                    shouldVisuallyIndicateCriticalIntersections = true;
                    break;
                default:
                    shouldVisuallyIndicateCriticalIntersections = false;
                    break;
            }
        }

        /// <summary>
        /// Dirtiness comes from the compute tasks, and each mode checks only the results it reads;
        /// direct toppling needs work if either task is dirty.
        /// </summary>
        private bool NeedsComputation()
        {
            switch (settingsDV.Value.FailureModeOption)
            {
                case eFailureModeOption.PlanarSliding:
                case eFailureModeOption.PlanarSlidingNoLimits:
                case eFailureModeOption.FlexuralToppling:
                    return computeCriticalVectors.PlanarKATask.IsDirty;

                case eFailureModeOption.WedgeSliding:
                    return computeCriticalVectors.IntersectionKATask.IsDirty;

                case eFailureModeOption.DirectToppling:
                    return computeCriticalVectors.PlanarKATask.IsDirty ||
                           computeCriticalVectors.IntersectionKATask.IsDirty;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Mirrors NeedsComputation: each mode computes only the results it reads, direct toppling
        /// computes everything, and any other mode computes nothing.
        /// </summary>
        private void ComputeForCurrentMode()
        {
            switch (settingsDV.Value.FailureModeOption)
            {
                case eFailureModeOption.PlanarSliding:
                case eFailureModeOption.PlanarSlidingNoLimits:
                case eFailureModeOption.FlexuralToppling:
                    computeCriticalVectors.ComputePlanar();
                    break;

                case eFailureModeOption.WedgeSliding:
                    computeCriticalVectors.ComputeIntersection();
                    break;

                case eFailureModeOption.DirectToppling:
                    computeCriticalVectors.ComputeAll();
                    break;
            }
        }

        #endregion

        /// <summary>
        /// DoWork handler of the BackgroundWorker created in TriggerComputation, so the computation
        /// runs off the calling thread.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs args)
        {
            ComputeForCurrentMode();
        }

        #endregion


        public void Dispose()
        {
            // The tracked values belong to the view and may feed other entities, so the trackers are
            // left as they are.
        }


        /// <summary>
        /// Computes the current mode's results in the background; once done, listeners hear of the new
        /// status and a request that arrived meanwhile is replayed.
        /// </summary>
        private void TriggerComputation()
        {
            // Set before the worker starts, so any ScheduleUpdate during the computation is
            // deferred into needsRecomputation.
            isComputationInProgress = true;
            var worker = new BackgroundWorker();
            worker.DoWork += DoWork;
            // When RunWorkerAsync is called from a thread with a synchronization context, such as
            // the UI thread, this handler runs back on that thread, keeping flag changes and
            // notifications there.
            worker.RunWorkerCompleted += (_, _) =>
            {
                isComputationInProgress = false;
                RaiseCriticalStatusChanged();
                // Replays at most one deferred request; ScheduleUpdate rechecks dirtiness, so if
                // the results are already fresh it only raises a notification.
                if (needsRecomputation)
                {
                    needsRecomputation = false;
                    ScheduleUpdate();
                }
            };
            worker.RunWorkerAsync();
        }
    }
}

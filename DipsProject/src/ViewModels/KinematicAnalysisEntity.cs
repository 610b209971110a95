/*
 * Presents one kinematic analysis (visibility, critical-vector highlighting and the analysis
 * settings) as bindable properties backed by shared SettableState objects. Every edit goes out as
 * SetState(...).Do(), and the ValueChanged handlers then raise PropertyChanged so bindings read
 * the new state back. The four angle setters are debounced, so a burst of edits becomes a single
 * settings change. The commands edit the settings in a dialog through a temporary entity and
 * export critical planes or intersections to CSV. Dispose must be called to detach the handlers
 * from the shared states.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsProject.Commands;
using DipsProject.ViewModels.EntityViewModels;
using DipsComputeFlow.Data;
using DipsData;
using DipsData.BearingData;
using DipsData.IntersectionData;
using LORRAVIA.CommonCode;
using eVectorMode = DipsAPI.eVectorMode;

namespace DipsProject.ViewModels
{
	public partial class KinematicAnalysisEntity : ObservableObject, IVisibilityObject, IDisposable
	{
		/// <summary>
		/// Builds the edit and export commands from the operation and undo/redo managers; it is
		/// disposed in Dispose.
		/// </summary>
		private readonly CommandBuilder _commandBuilder;
		readonly SettableState<bool> isVisible;
		readonly SettableState<bool> highlightCriticalVectors;
		public readonly SettableState<KinematicAnalysisSettings> settings;
		/// <summary>
		/// Each tracker calls its callback when the tracked value changes, and those callbacks only
		/// re-raise PropertyChanged for settings.
		/// </summary>
		readonly DynamicValueTracker<eVectorMode> vectorModeDVT;
		readonly DynamicValueTracker<StereonetProjectionMode> projectionModeDVT;
		public readonly DynamicValue<KinematicAnalysisDisplayOptions> displayOptions;
		readonly DynamicValueTracker<KinematicAnalysisDisplayOptions> displayOptionsDVT;
		private readonly CriticalVectorTracker criticalVectorTracker;

		/// <summary>
		/// Each angle field has its own token and pending value, so typing in one field never
		/// cancels another field's pending update.
		/// </summary>
		private const int SettingsDebounceDelayMs = 500; // 500ms
		private CancellationTokenSource? _slopeDipDebounceToken;
		/// <summary>
		/// Holds the latest requested value; it is read only after the delay, so the last value
		/// typed wins.
		/// </summary>
		private double _pendingSlopeDip;

		private CancellationTokenSource? _slopeDipDirectionDebounceToken;
		private double _pendingSlopeDipDirection;

		private CancellationTokenSource? _frictionAngleDebounceToken;
		private double _pendingFrictionAngle;

		private CancellationTokenSource? _lateralLimitsDebounceToken;
		private double _pendingLateralLimits;

		public KinematicAnalysisEntity(SettableState<bool> isVisible, SettableState<bool> highlightCriticalVectors, SettableState<KinematicAnalysisSettings> settings, DynamicValue<eVectorMode> vectorModeDV, DynamicValue<StereonetProjectionMode> projectionModeDV, DynamicValue<KinematicAnalysisDisplayOptions> displayOptionsDV, DynamicValue<IPolesProvider> polesDV, DynamicValue<IEnumerable<Intersection<Planar>>> intersectionsDV, IProvideColumnData columnData, KinematicAnalysisManager kinematicManager, IOperationManager operationManager, IUndoRedoManager undoRedoManager, CriticalVectorTracker criticalVectorTracker)
		{
			_commandBuilder = new CommandBuilder(operationManager, undoRedoManager);
			this.isVisible = isVisible;
			this.isVisible.ValueChanged += OnIsVisibleChanged;
			// Seeds the cached flag because OnIsVisibleChanged fires only on later changes.
			this.IsVisible_Internal = isVisible.Value;
			this.highlightCriticalVectors = highlightCriticalVectors;
			this.highlightCriticalVectors.ValueChanged += OnHighlightCriticalVectorsChanged;
			this.settings = settings;
			this.settings.ValueChanged += OnSettingsChanged;
			this.criticalVectorTracker = criticalVectorTracker;

			vectorModeDVT = new(vectorModeDV, x => { OnVectorModeChanged(); }, true);
			projectionModeDVT = new(projectionModeDV, x => { OnProjectionModeChanged(); }, true);
			this.displayOptions = displayOptionsDV;
			displayOptionsDVT = new(displayOptionsDV, x => { OnDisplayOptionsChanged(); }, true);

			// The launcher is fetched once through the messenger and captured by all three command
			// lambdas.
			IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;

			// The command counts as finished only when complete() runs in the dialog's Closing
			// handler, not when ShowDialog returns.
			this.EditKinematicAnalysisCommand = _commandBuilder.CreateCommand(
				"Edit kinematic analysis settings",
				complete =>
				{
					// create settings dialog
					IsEditing = true;
					// The dialog edits a temporary entity seeded from the current values, so the
					// real states stay untouched until the dialog is accepted.
					TempKinematicAnalysisEntity tempEntity = kinematicManager.AddTempKinematicAnalysis(isVisible.Value, settings.Value, vectorModeDVT.ValueToTrack);
					tempEntity.EntityMode = eEntityMode.Edit;
					KinematicAnalysisDialogVM dialogVM = new KinematicAnalysisDialogVM(tempEntity, isVisible.Value, settings.Value);
					dialogVM.Closing += (o, e) =>
					{
						tempEntity.EntityMode = eEntityMode.Idle;
						// On acceptance, the visibility and settings changes are joined with
						// Append and Rename and then applied by a single Do; a cancelled dialog
						// applies nothing.
						if (dialogVM.DialogResult)
						{
							isVisible
								.SetState(dialogVM.ApplyKinematicAnalysis)
								.Append(settings.SetState(dialogVM.GetModel()))
								.Rename("Edit kinematic analysis settings")
								.Do();
						}
						// Runs whatever the result, so the temporary entity is removed and
						// IsEditing is cleared before complete() ends the command.
						kinematicManager.RemoveTempKinematicAnalysis(tempEntity);
						IsEditing = false;
						complete();
					};
					dialogLauncher.ShowDialog(dialogVM);
				});

			// Only broadcasts a message; the sensitivity editing is handled by whoever receives
			// it.
			this.EditKinematicSensitivityCommand = new RelayCommand(
				() => WeakReferenceMessenger.Default.Send(new EditKinematicSensitivityMessage()));


			ExportCriticalPlanesCommand = _commandBuilder.CreateCommand(
				"Export critical planes",
				() =>
				{
					try
					{
						// A cancelled save dialog returns false and nothing is written.
						if (dialogLauncher.ShowSaveFileDialog("Critical Planes", "CSV files (*.csv)|*.csv", out string? path))
						{
							// Large pole sets go through the long-action handler when one answers
							// the request; otherwise the file is written synchronously on this
							// thread.
							if (StereonetViewModelHelpers.ShouldUsePolesProgressBar(polesDV?.Value))
							{
								if (WeakReferenceMessenger.Default.Send(new LongActionHandlerRequestMessage()).Response is ILongActionHandler longActionHandler)
								{
									longActionHandler.SetupLongAction(
										"Exporting critical planes...",
										false, false);

									// The path is non-null here because the save dialog returned
									// true.
									longActionHandler.DoLongAction((sender, args) => WriteCriticalPlanesData(path!, columnData, polesDV.Value), null);
								}
								else
								{
									WriteCriticalPlanesData(path!, columnData, polesDV.Value);
								}
							}
							else
							{
								WriteCriticalPlanesData(path!, columnData, polesDV.Value);
							}
						}
					}
					catch (Exception)
					{
						// Any exception thrown inside the try, such as a locked or read-only file,
						// is shown as a message box instead of propagating.
						dialogLauncher.ShowErrorMessageBox("Export Error", "Error exporting critical planes data. Ensure you have access to the file.");
					}
				});

			ExportCriticalIntersectionsCommand = _commandBuilder.CreateCommand(
				"Export critical intersections",
				() =>
                {
					try
					{
						if (dialogLauncher.ShowSaveFileDialog("Critical Intersections", "CSV files (*.csv)|*.csv", out string? path))
						{
							if (StereonetViewModelHelpers.ShouldUseIntersectionsProgressBar(polesDV?.Value))
							{
								if (WeakReferenceMessenger.Default.Send(new LongActionHandlerRequestMessage()).Response is ILongActionHandler longActionHandler)
								{
									longActionHandler.SetupLongAction(
										"Exporting critical intersections...",
										false, false);

									longActionHandler.DoLongAction((sender, args) => WriteCriticalIntersectionsData(path!, intersectionsDV.Value), null);
								}
								else
								{
									WriteCriticalIntersectionsData(path!, intersectionsDV.Value);
								}
							}
							else
							{
								WriteCriticalIntersectionsData(path!, intersectionsDV.Value);
							}
						}
					}
					catch (Exception)
					{
						dialogLauncher.ShowErrorMessageBox("Export Error", "Error exporting critical intersections data. Ensure you have access to the file.");
					}
				});
			
		}

		private void WriteCriticalPlanesData(string path, IProvideColumnData columnData, IPolesProvider polesProvider)
		{
			// Overwrites (append is false) in UTF-8 using the settings current at write time; the
			// using block closes the file even when the helper throws.
			using(StreamWriter sw = new StreamWriter(path, false, Encoding.UTF8))
			{
				KinematicAnalysisHelper.Write(settings.Value, columnData, polesProvider, sw);
			}
		}

		private void WriteCriticalIntersectionsData(string path, IEnumerable<Intersection<Planar>> intersections)
		{
			using(StreamWriter sw = new StreamWriter(path, false, Encoding.UTF8))
			{
				KinematicAnalysisHelper.Write(settings.Value, intersections, sw);
			}
		}


		public string Name => "Kinematic Analysis";
		/// <summary>
		/// Reads false while the dialog is open even if the state is true. The setter compares
		/// against the cached state: with the state true and editing in progress, setting true does
		/// nothing. The bound value only updates when OnIsVisibleChanged runs.
		/// </summary>
		public bool IsVisible { get { return this.IsVisible_Internal && !this.IsEditing; } set { if (value != this.IsVisible_Internal) { this.isVisible.SetState(value).Do(); } } }

		[ObservableProperty]
		bool isVisible_Internal;
		[ObservableProperty]
		bool isEditing;

        /// <summary>
        /// Hides the entity while editing by re-raising IsVisible, and tells the critical-vector
        /// tracker about the edit.
        /// </summary>
        partial void OnIsEditingChanged(bool value)
        {
	        OnPropertyChanged(nameof(IsVisible));
	        criticalVectorTracker.SetIsBeingEdited(value);
        }

        private void OnIsVisibleChanged(bool newValue)
		{
			this.IsVisible_Internal = newValue;
			OnPropertyChanged(nameof(IsVisible));
		}
		/// <summary>
		/// Any settings change can alter each derived property, including ShowLateralLimits through
		/// FailureMode, so all of them are re-raised.
		/// </summary>
		private void OnSettingsChanged(KinematicAnalysisSettings newSettings)
		{
			OnPropertyChanged(nameof(settings));
			OnPropertyChanged(nameof(FailureMode));
			OnPropertyChanged(nameof(SlopeDip));
			OnPropertyChanged(nameof(SlopeDipDirection));
			OnPropertyChanged(nameof(FrictionAngle));
			OnPropertyChanged(nameof(LateralLimits));
			OnPropertyChanged(nameof(ShowLateralLimits));
		}
		private void OnVectorModeChanged()
		{
			OnPropertyChanged(nameof(settings));
		}
		private void OnProjectionModeChanged()
		{
			OnPropertyChanged(nameof(settings));
		}
		private void OnDisplayOptionsChanged()
		{
			OnPropertyChanged(nameof(settings));
		}

		/// <summary>
		/// Each call cancels the previous delay, and only a call that waits 500 ms uncancelled
		/// writes its value. For example, setting 30, then 31, then 32 within half a second applies
		/// only 32. The cancellation exception is swallowed because it is the normal outcome.
		/// </summary>
		private async void DebounceSlopeDipUpdate(double value)
		{
			_pendingSlopeDip = value;
			_slopeDipDebounceToken?.Cancel();
			var token = _slopeDipDebounceToken = new CancellationTokenSource();
			try
			{
				await Task.Delay(SettingsDebounceDelayMs, token.Token);
				var updated = this.settings.Value;
				updated.SlopeDip = AngleData.FromDegrees(_pendingSlopeDip);
				this.settings.SetState(updated).Do();
			}
			catch (TaskCanceledException) { }
		}

		/// <summary>
		/// Same debounce as DebounceSlopeDipUpdate, applied to the slope dip direction.
		/// </summary>
		private async void DebounceSlopeDipDirectionUpdate(double value)
		{
			_pendingSlopeDipDirection = value;
			_slopeDipDirectionDebounceToken?.Cancel();
			var token = _slopeDipDirectionDebounceToken = new CancellationTokenSource();
			try
			{
				await Task.Delay(SettingsDebounceDelayMs, token.Token);
				var updated = this.settings.Value;
				updated.SlopeDipDirection = AngleData.FromDegrees(_pendingSlopeDipDirection);
				this.settings.SetState(updated).Do();
			}
			catch (TaskCanceledException) { }
		}

		/// <summary>
		/// Same debounce as DebounceSlopeDipUpdate, applied to the friction angle.
		/// </summary>
		private async void DebounceFrictionAngleUpdate(double value)
		{
			_pendingFrictionAngle = value;
			_frictionAngleDebounceToken?.Cancel();
			var token = _frictionAngleDebounceToken = new CancellationTokenSource();
			try
			{
				await Task.Delay(SettingsDebounceDelayMs, token.Token);
				var updated = this.settings.Value;
				updated.FrictionAngle = AngleData.FromDegrees(_pendingFrictionAngle);
				this.settings.SetState(updated).Do();
			}
			catch (TaskCanceledException) { }
		}

		/// <summary>
		/// Same debounce as DebounceSlopeDipUpdate, applied to the lateral limits.
		/// </summary>
		private async void DebounceLateralLimitsUpdate(double value)
		{
			_pendingLateralLimits = value;
			_lateralLimitsDebounceToken?.Cancel();
			var token = _lateralLimitsDebounceToken = new CancellationTokenSource();
			try
			{
				await Task.Delay(SettingsDebounceDelayMs, token.Token);
				var updated = this.settings.Value;
				updated.LateralLimits = AngleData.FromDegrees(_pendingLateralLimits);
				this.settings.SetState(updated).Do();
			}
			catch (TaskCanceledException) { }
		}

		public bool HighlightCriticalVectors
		{
			get
			{
				return this.highlightCriticalVectors.Value;
			}
			set
			{
				// Skips the state change when the value is unchanged.
				if (value != this.highlightCriticalVectors.Value)
				{
					this.highlightCriticalVectors.SetState(value).Do();
				}
			}
		}
		private void OnHighlightCriticalVectorsChanged(bool newValue)
		{
			OnPropertyChanged(nameof(HighlightCriticalVectors));
		}

		public IEnumerable<FailureModeOptionVM> FailureModes { get { return EnumViewModel<eFailureModeOption, FailureModeOptionVM>.AllOptions; } }
		public FailureModeOptionVM FailureMode
		{
			get
			{
				return EnumViewModel<eFailureModeOption,FailureModeOptionVM>.FromEnumValue(this.settings.Value.FailureModeOption);
			}
			set
			{
				// Unlike the angles, a failure mode change is applied immediately, without a
				// debounce.
				if (this.settings.Value.FailureModeOption != value.enumValue)
				{
					KinematicAnalysisSettings updated = this.settings.Value;
					updated.FailureModeOption = value.enumValue;
					this.settings.SetState(updated).Do();
				}
			}
		}

		public double SlopeDip
		{
			// Rounded to FPAngle.NumberOfDegreeDecimalPlaces. Because the setter only starts a
			// debounce, the getter keeps returning the old value for up to 500 ms.
			get { return Math.Round(this.settings.Value.SlopeDip.Degrees, FPAngle.NumberOfDegreeDecimalPlaces); }
			set { DebounceSlopeDipUpdate(value); }
		}

		public double SlopeDipDirection
		{
			get { return Math.Round(this.settings.Value.SlopeDipDirection.Degrees, FPAngle.NumberOfDegreeDecimalPlaces); }
			set { DebounceSlopeDipDirectionUpdate(value); }
		}

		public double FrictionAngle
		{
			get { return Math.Round(this.settings.Value.FrictionAngle.Degrees, FPAngle.NumberOfDegreeDecimalPlaces); }
			set { DebounceFrictionAngleUpdate(value); }
		}

		public double LateralLimits
		{
			get { return Math.Round(this.settings.Value.LateralLimits.Degrees, FPAngle.NumberOfDegreeDecimalPlaces); }
			set { DebounceLateralLimitsUpdate(value); }
		}

		/// <summary>
		/// Lateral limits apply to every failure mode except wedge sliding and planar sliding
		/// without limits.
		/// </summary>
		public bool ShowLateralLimits { get { return FailureMode != FailureModeOptionVM.WedgeSliding && FailureMode != FailureModeOptionVM.PlanarSlidingNoLimits; } }

		public IRelayCommand EditKinematicAnalysisCommand { get; }
		public IRelayCommand EditKinematicSensitivityCommand { get; }

		public IRelayCommand ExportCriticalPlanesCommand { get; }

		public IRelayCommand ExportCriticalIntersectionsCommand { get; }


	    /// <summary>
	    /// Detaches from the shared states so they stop calling into this object, then disposes the
	    /// command builder.
	    /// </summary>
	    public void Dispose()
	    {
	    	isVisible.ValueChanged -= OnIsVisibleChanged;
	    	highlightCriticalVectors.ValueChanged -= OnHighlightCriticalVectorsChanged;
	    	settings.ValueChanged -= OnSettingsChanged;
	    	_commandBuilder.Dispose();
	    }
	}
}

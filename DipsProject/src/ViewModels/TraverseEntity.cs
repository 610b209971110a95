/*
 * Wraps one orientation data set and its visibility options as a bindable view model. The
 * constructor subscribes to the data state, a cached wrapper around the options state, and two
 * tracked settings values, and each change is turned into property-change notifications for the
 * matching properties. The flag setters deep-clone the current options, change one field and
 * submit the copy through SetState(...).Do(), so new values reach the getters only through the
 * options' ValueChanged event. The pole and polyline getters ask the engine to rebuild traverse
 * geometry on every read. Dispose unsubscribes the handlers attached to the options wrapper and
 * the data state.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using DipsComputeFlow.Data;
using DipsData.BearingData;
using DipsData.TraverseData;
using LORRAVIA.CommonCode;
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging.Messages;
using CommunityToolkit.Mvvm.Messaging;
using ProtoBuf;
using AppAPI;
using TrendPlunge = DipsData.BearingData.TrendPlunge;


namespace DipsProject.ViewModels
{
	/// <summary>
	/// Pairs a data set with a string identifier; both properties stay settable after construction.
	/// </summary>
	public class TraverseWithID
	{
		public TraverseWithID(string id, OrientationDataSet data)
		{
			ID = id;
			TraverseData = data;
		}

		public string ID { get; set; }
		public OrientationDataSet TraverseData { get; set; }
	}

	public partial class TraverseEntity : ObservableValidator, IVisibilityObject, IGroupableVisibilityObject, IDisposable
	{
		/// <summary>
		/// Holds a CachedSettable, so option getters read the value last delivered by the wrapped
		/// state's event rather than querying it directly.
		/// </summary>
		private readonly SettableState<TraverseEntityVisibility> options;
		public readonly SettableState<OrientationDataSet> traverse;
		private readonly DynamicValueTracker<WeightingSettings> weightingSettingsDVT;
		private readonly DynamicValueTracker<SymbolDisplaySetting> symbolSettingsDVT;

		[ObservableProperty]
		private bool isParentVisible = true;

		public TraverseEntity(
			ITrackableSetItem<OrientationDataSet> objectReference,
			SettableState<OrientationDataSet> data,
			SettableState<TraverseEntityVisibility> options,
			DynamicValue<WeightingSettings> weightingSettings,
			DynamicValue<SymbolDisplaySetting> symbolSettingsDV
		)
		{
			this.TrackableSetItem = objectReference;
			this.options = new CachedSettable<TraverseEntityVisibility>(options);
			this.options.ValueChanged += this.OnOptionsChanged;
			this.traverse = data;
			this.traverse.ValueChanged += OnTraverseChanged;
			this.weightingSettingsDVT = new DynamicValueTracker<WeightingSettings>(weightingSettings, x => OnWeightingSettingsChanged());
			this.symbolSettingsDVT = new DynamicValueTracker<SymbolDisplaySetting>(symbolSettingsDV, x => OnSymbolSettingsChanged());
			// Seeds the last-notified flags from the options passed in, so the first change raises
			// ShowAllPoints or ShowBlindZone only if that flag differs from its value at
			// construction.
			this._previousShowAllPoints = options.Value.Options.ShowAllPoints;
			this._previousShowBlindZone = options.Value.Options.ShowBlindZone;
		}

		private void OnTraverseChanged(OrientationDataSet traverse)
		{
			OnPropertyChanged(nameof(this.Name));
			OnPropertyChanged(nameof(this.TraverseData));
		}

		/// <summary>
		/// Null means nothing has been recorded yet; the comparisons below treat null as a change.
		/// </summary>
		private bool? _previousShowAllPoints = null;
		private bool? _previousShowBlindZone = null;
		/// <summary>
		/// IsVisible and ShowLabel are always notified, but ShowAllPoints and ShowBlindZone only
		/// for Clinorule data when the flag differs from the last notified value. For example, with
		/// a previous value of true, an incoming true raises nothing, while an incoming false
		/// raises the event and records false.
		/// </summary>
		private void OnOptionsChanged(TraverseEntityVisibility options)
		{
			OnPropertyChanged(nameof(this.IsVisible));
			OnPropertyChanged(nameof(this.ShowLabel));

			var currentShowAllPoints = options.Options.ShowAllPoints;
			if (this.CanShowAllPoints)
			{
				if (this._previousShowAllPoints == null ||
					this._previousShowAllPoints.Value != currentShowAllPoints)
				{
					this.OnPropertyChanged(nameof(this.ShowAllPoints));
					this._previousShowAllPoints = currentShowAllPoints;
				}
			}

			var currentShowBlindZone = options.Options.ShowBlindZone;
			if (this.CanShowBlindZone)
			{
				if (this._previousShowBlindZone == null ||
					this._previousShowBlindZone.Value != currentShowBlindZone)
				{
					this.OnPropertyChanged(nameof(this.ShowBlindZone));
					this._previousShowBlindZone = currentShowBlindZone;
				}
			}
		}

		private void OnWeightingSettingsChanged()
		{
			// A change in weighting settings affects only the bias angle shown here.
			this.OnPropertyChanged(nameof(this.MinBiasAngle));
		}

		private void OnSymbolSettingsChanged()
		{
			this.OnPropertyChanged(nameof(this.SymbolSettings));
		}

		public ITrackableSetItem<OrientationDataSet> TrackableSetItem { get; }
		public OrientationDataSet TraverseData => this.traverse.Value;

		/// <summary>
		/// Only Clinorule data sets offer the show-all-points option.
		/// </summary>
		public bool CanShowAllPoints
		{
			get
			{
				return this.TraverseData.OrientationDataType == eOrientationDataType.Clinorule;
			}
		}

		public bool ShowAllPoints
		{
			get => this.options.Value.Options.ShowAllPoints;
			set
			{
				// Cloning leaves the cached value untouched; the getter keeps returning the old
				// flag until the wrapped state raises ValueChanged and the cache is replaced.
				var next = Serializer.DeepClone(this.options.Value);
				next.Options.ShowAllPoints = value;
				this.options.SetState(next).Do();
			}
		}


		public bool ShowLabel
		{
			get => this.options.Value.Options.ShowLabel;
			set
			{
				var next = Serializer.DeepClone(this.options.Value);
				next.Options.ShowLabel = value;
				this.options.SetState(next).Do();
			}
		}


		/// <summary>
		/// Blind zones apply to Clinorule data sets.
		/// </summary>
		public bool CanShowBlindZone
		{
			get
			{
				return this.TraverseData.OrientationDataType == eOrientationDataType.Clinorule;
			}
		}

		public bool ShowBlindZone
		{
			get => this.options.Value.Options.ShowBlindZone;
			set
			{
				var next = Serializer.DeepClone(this.options.Value);
				next.Options.ShowBlindZone = value;
				this.options.SetState(next).Do();
			}
		}

		public string TraverseType
		{
			get
			{
				// Maps the enum value to its view-model entry to get a display name.
				return EnumViewModel<eOrientationDataType, OrientationDataTypeVM>.FromEnumValue(this.TraverseData.OrientationDataType).DisplayName;
			}
		}

		public string Name => this.traverse.Value.Name;

		public bool IsVisible
		{
			get => this.options.Value.IsVisible;
			set
			{
				var next = Serializer.DeepClone(this.options.Value);
				next.IsVisible = value;
				this.options.SetState(next).Do();
			}
		}

		public IEnumerable<TrendPlunge> TraverseOrientationPoles
		{
			get
			{
				// The conversion runs on every read; a null result at either level yields an empty
				// sequence.
				var traverseData = DipsEngine.GetTraverseDataFromOrientationDataSet(this.TraverseData, DipsEngine.unitsForType)?.Traverse;

				if (traverseData != null)
				{
					// A borehole gives its distinct survey orientations, a planar or clinorule
					// traverse gives its single orientation, and spot mapping gives none. Any
					// other traverse type throws.
					switch (traverseData.Traverse)
					{
						case IBoreholeTraverse borehole:
							return borehole.GetDistinctSurveyOrientations();
						case PlanarTraverse planar:
							return new[] { planar.TraverseOrientation };
						case ClinoruleTraverse clinorule:
							return new[] { clinorule.TraverseOrientation };
						case SpotMappingTraverse spotMappingTraverse:
							return Enumerable.Empty<TrendPlunge>();
						default:
							throw new System.NotImplementedException("Unknown traverse type.");
					}
				}

				return Enumerable.Empty<TrendPlunge>();
			}
		}

		/// <summary>
		/// Returns null rather than an empty sequence unless the data is Clinorule and converts to
		/// a borehole traverse, so callers must check for null.
		/// </summary>
		public IEnumerable<Vector3D> TraversePolylineFor3D
		{
			get
			{
				var traverse = this.TraverseData;
				if (traverse.OrientationDataType == eOrientationDataType.Clinorule)
				{
					var traverseData = DipsEngine.GetTraverseDataFromOrientationDataSet(traverse, DipsEngine.unitsForType)?.Traverse;
					if (traverseData != null)
					{
						switch (traverseData.Traverse)
						{
							case IBoreholeTraverse borehole:
								return borehole.GetPolyline();
							default:
								break;
						}
					}
				}
				return null;
			}
		}

		/// <summary>
		/// The toolkit generates a command property from this method, and the message identifies
		/// the traverse only by its name.
		/// </summary>
		[RelayCommand]
		private void EditTraverse()
		{
			WeakReferenceMessenger.Default.Send(new EditTraverseRequestMessage(this.Name));
        }

		/// <summary>
		/// Keeps its own copy of the wrapped state's value, updated only by that state's event,
		/// while writes pass straight through to the wrapped state.
		/// </summary>
		private class CachedSettable<T> : SettableState<T>, DynamicValue<T>
		{
			private readonly SettableState<T> internalSettable;
			private T valInternal;

			public CachedSettable(SettableState<T> internalSettable)
			{
				this.internalSettable = internalSettable;
				this.valInternal = internalSettable.Value;
				this.internalSettable.ValueChanged += this.handleNew;
			}

			public T Value => this.valInternal;

			public event Action<T> ValueChanged;

			public IStateChangingActionContext SetState(T newValue)
			{
				return this.internalSettable.SetState(newValue);
			}

			private void handleNew(T val)
			{
				// The cache is updated before the event is raised, so handlers that read Value see
				// the new value.
				this.valInternal = val;
				this.ValueChanged?.Invoke(this.valInternal);
			}
		}


	    public void Dispose()
	    {
	    	// Handlers must be detached so this entity stops receiving updates after it is
	    	// discarded.
	    	options.ValueChanged -= OnOptionsChanged;
	    	traverse.ValueChanged -= OnTraverseChanged;
	    }


	    /// <summary>
	    /// The minimum bias angle of the weighting settings; it bounds the traverse's blind zone.
	    /// </summary>
	    public DipsAPI.CoreTypes.AngleData MinBiasAngle => this.weightingSettingsDVT.ValueToTrack.MinimumBiasAngle;

	    /// <summary>
	    /// Returns the tracked symbol settings, and changes to them are announced through
	    /// OnSymbolSettingsChanged.
	    /// </summary>
	    public SymbolDisplaySetting SymbolSettings => this.symbolSettingsDVT.ValueToTrack;
	}
}

/*
 * Wraps one DipsAPI OrientationDataSet as a bindable view model for editing a traverse, its survey
 * rows and its discontinuity rows. Scalar properties write straight into the wrapped model through
 * SetProperty. The angle and row view models are copied back into the model only when GetModel
 * calls UpdateModelFromCurrentVMState. Property changes on this object, its angles and its rows,
 * and changes to the row and column collections, all go through PropertyChangedPassing, which
 * raises the edited event. Grid columns are ColumnVM objects, and each custom one is paired with a
 * CustomColumnHelper holding its index in the CustomColumnModel; that index has to stay aligned
 * through adds, renames, unit changes and deletes. The getAllInSet callback lets the view model
 * check names and custom column types against the other data sets it returns.
 */
using System.Collections;
using DipsAPI;
using DipsProject.DataDescriptors;
using LORRAVIA.CommonCode;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using LORRAVIA.CommonCode.ViewModel;
using DipsProject.DataDescriptors;

namespace DipsProject.ViewModels
{
	public partial class OrientationDataSetVM : ObservableObject
	{
		/// <summary>
		/// The wrapped model. Simple properties write into it at once, but the orientation angles
		/// and the row lists reach it only through UpdateModelFromCurrentVMState.
		/// </summary>
		public readonly OrientationDataSet newData;
		/// <summary>
		/// Returns the view models of the whole set; it is used for name uniqueness and for custom
		/// column name and type checks, and callers filter this instance out where it must not
		/// count.
		/// </summary>
		private Func<IEnumerable<OrientationDataSetVM>> getAllInSet;

		/// <summary>
		/// Wrap the model's extra column collections. Each row view model is given the matching
		/// one, so rows and grid columns agree on the custom column indexes.
		/// </summary>
		public readonly CustomColumnModel DiscontinuityCustomColumnModel;
		public readonly CustomColumnModel SurveyDataCustomColumnModel;

		/// <summary>
		/// Raised on every change that counts as an edit, not only the first, and listeners get no
		/// detail on what changed.
		/// </summary>
		public event Action AtFirstIWasUnEditedButIHaveSinceBecomeEditedAndWouldLikeFolksToKnowAboutThatFact;

		/// <summary>
		/// Tab selection flags bound by the view; the orientationDataType setter moves the
		/// selection off the survey tab when survey data no longer applies.
		/// </summary>
		[ObservableProperty]
		bool traverseTabSelected = true;

		[ObservableProperty]
		bool surveyDataTabSelected;

		[ObservableProperty]
		bool discontinuitiesTabSelected;

		/// <summary>
		/// Snapshot written by SaveTabSelection, then used and cleared by RestoreTabSelection.
		/// </summary>
		bool old_surveyDataTabSelected, old_traverseTabSelected, old_discontinuitiesTabSelected;

		/// <summary>
		/// Copies the live view model state into newData: first the four angles, then both row
		/// lists rebuilt from scratch, so rows removed in a grid drop out of the model and the
		/// model order follows the grid. Survey rows hand over their wrapped sData object, while
		/// discontinuity rows build a fresh model through ToModel.
		/// </summary>
		void UpdateModelFromCurrentVMState()
		{
			newData.Orient1 = Orient1.GetModel();
			newData.Orient2 = Orient2.GetModel();
			newData.Orient3 = Orient3.GetModel();
			newData.Declination = Declination.GetModel();
			newData.DiscontinuityList.Clear();
			foreach (var c in DiscontinutiyDatas)
			{
				newData.DiscontinuityList.Add(c.ToModel());
			}
			newData.SurveyList.Clear();
			foreach (var sData in SurveyDatas)
			{
				newData.SurveyList.Add(sData.sData);
			}
		}

		/// <summary>
		/// Callers should use this rather than read newData directly, because angle and row edits
		/// only reach the model in this sync step.
		/// </summary>
		public DipsAPI.OrientationDataSet GetModel() 
		{
			UpdateModelFromCurrentVMState();
			return newData;
		}

		/// <summary>
		/// Adds one message per kind of blank required value, not one per row, and keeps going
		/// after the first problem; an empty list means the data set passes.
		/// </summary>
		public List<string> ValidateNullRequiredData()
		{
			List<string> nullErrors = new();
			// go through the lists and see if any are missing a value:
			if (orientationDataType.hasSurveyData)
			{
				// Survey rows are checked only when the data type has survey data, so survey rows
				// kept under another type do not block validation.
				if (SurveyDatas.Any(x => x.Trend == null || x.Plunge == null))
				{
					nullErrors.Add("Trend and Plunge columns cannot be blank for Survey data.");
				}
				if (SurveyDatas.Any(x => x.Distance == null))
				{
					nullErrors.Add("Distance column cannot be blank for Survey data.");
				}
			}

			// The message uses the current discontinuity convention's Orient1Name and Orient2Name,
			// so it names the columns the way the grid headers do.
			if (DiscontinutiyDatas.Any(x => x.Orient1 == null || x.Orient2 == null))
			{
				nullErrors.Add($"{this.discontinuityOrientationConvention.Orient1Name} and {this.discontinuityOrientationConvention.Orient2Name} columns cannot be blank for Discontinuities.");
			}

			// Coordinates are all or nothing: X, Y and Z all blank passes, all three filled
			// passes, and anything in between fails. For example X=10, Y=20, Z=null adds the
			// message, and all three null does not.
			if (DiscontinutiyDatas.Any(x => !(
				    (x.X == null && x.Y == null && x.Z == null) ||
				    (x.X != null && x.Y != null && x.Z != null)
			    )))
			{
				nullErrors.Add($"X, Y, Z columns cannot be (partially) blank for Discontinuities.");
			}

			return nullErrors;

		}

		/// <summary>
		/// Null column collections and row lists in the model are filled in first, because the
		/// CustomColumnModel wrappers and the row view models read them right after. Each angle
		/// gets a validator, and declination uses its own.
		/// </summary>
		public OrientationDataSetVM(OrientationDataSet newModel, Func<IEnumerable<OrientationDataSetVM>> getAllInSet)
		{
			newData = newModel;
			newData.DiscontinuityExtraColumns ??= new CustomColumnCollection();
			newData.DiscontinuityList ??= [];
			newData.SurveyExtraColumns ??= new CustomColumnCollection();
			newData.SurveyList ??= [];
			// Each angle change is passed on as an edit of the data set.
			Orient1 = new AngleVM(newData.Orient1, Validators.AngleValidator.Instance);
			Orient1.PropertyChanged += PropertyChangedPassing;
			Orient2 = new AngleVM(newData.Orient2, Validators.AngleValidator.Instance);
			Orient2.PropertyChanged += PropertyChangedPassing;
			Orient3 = new AngleVM(newData.Orient3, Validators.AngleValidator.Instance);
			Orient3.PropertyChanged += PropertyChangedPassing;
			Declination = new AngleVM(newData.Declination, Validators.DeclinationValidator.Instance);
			Declination.PropertyChanged += PropertyChangedPassing;
			DiscontinuityCustomColumnModel = new CustomColumnModel(newData.DiscontinuityExtraColumns);
			SurveyDataCustomColumnModel = new CustomColumnModel(newData.SurveyExtraColumns);
			// Every row view model gets the shared column model, so its extra data lines up with
			// the custom columns.
			var discontinuityRows = new ObservableCollection<DiscontinuityVM>(
				newModel.DiscontinuityList.Select(x => new DiscontinuityVM(x, DiscontinuityCustomColumnModel))
			);
			// An edited cell, or a row added or deleted, counts as an edit of the data set.
			foreach (var row in discontinuityRows) row.PropertyChanged += PropertyChangedPassing;
			discontinuityRows.CollectionChanged += CollectionChangedPassing;
			DiscontinutiyDatas = discontinuityRows;
			SurveyDatas = new ObservableCollection<SurveyDataVM>(newModel.SurveyList.Select(x => new SurveyDataVM(x, SurveyDataCustomColumnModel)));
			// The same for survey rows.
			foreach (var row in SurveyDatas) row.PropertyChanged += PropertyChangedPassing;
			SurveyDatas.CollectionChanged += CollectionChangedPassing;
			// The dialog launcher comes from whichever recipient answers this request on the
			// default messenger, and every dialog and error box here goes through it. Reading
			// Response on a toolkit request message throws when no recipient has replied, so a
			// responder must be registered before these view models are built.
			dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;

			InitAllColumns();

			// FormatModel turns each stored formatter into a formatter model. Assigning through
			// the public setters writes the formatter back into newData and, for survey and
			// discontinuity units, puts the unit name on the matching column so its header shows
			// it.
			TraverseElevationUnit = TraverseElevationDataType.FormatModel(newData.TraverseElevationUnit);
			TraverseXYZUnit = TraverseXYZDataType.FormatModel(newData.TraverseXYZUnit);
			TraverseDepthUnit = TraverseDepthDataType.FormatModel(newData.TraverseDepthUnit);
			SurveyDistanceUnit = SurveyDistanceDataType.FormatModel(newData.SurveyDistanceUnit);
			DiscontinuityDistanceUnit = DiscontinuityDistanceDataType.FormatModel(newData.DiscontinuityDistanceUnit);
			DiscontinuityXYZUnit = DiscontinuityXYZDataType.FormatModel(newData.DiscontinuityXYZUnit);
			DiscontinuityPersistenceUnit = DiscontinuityPersistenceDataType.FormatModel(newData.DiscontinuityPersistenceUnit);
			this.getAllInSet = getAllInSet;

			// The check ignores case and leaves this instance out. With other names 'North wall'
			// and 'Bench 3', the input 'north WALL' returns false, and this data set's own current
			// name returns true unless another set shares it.
			IsNameUniqueFunc = (s) => !getAllInSet().Where(x => x != this).Any(x => string.Equals(x.Name, s, StringComparison.OrdinalIgnoreCase));
			// Hooked up last, so the assignments made during construction do not raise the edited
			// event. A custom column added or deleted is an edit too.
			this.PropertyChanged += PropertyChangedPassing;
			DiscontinutiyColumns.CollectionChanged += CollectionChangedPassing;
			SurveyColumns.CollectionChanged += CollectionChangedPassing;
		}

		/// <summary>
		/// Sender and arguments are ignored, which is why CollectionChangedPassing can hand in a
		/// null argument object.
		/// </summary>
		void PropertyChangedPassing(object? sender, PropertyChangedEventArgs e)
		{
			AtFirstIWasUnEditedButIHaveSinceBecomeEditedAndWouldLikeFolksToKnowAboutThatFact?.Invoke();
		}

		/// <summary>
		/// So does a row or a custom column added or deleted.
		/// </summary>
		void CollectionChangedPassing(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) => PropertyChangedPassing(sender, null!);

		IDialogLauncher dialogLauncher { get; }
		/// <summary>
		/// Lets the view check a proposed Name before it is accepted.
		/// </summary>
		public Func<string, bool> IsNameUniqueFunc { get; }
		/// <summary>
		/// SetProperty with the model overload writes through the callback and raises
		/// PropertyChanged only when the value differs. Because this object listens to its own
		/// PropertyChanged, a real change also raises the edited event.
		/// </summary>
		public string Name
		{
			get => newData.Name;
			set => this.SetProperty(newData.Name, value, newData,
				(m, v) => newData.Name = v);
		}

		/// <summary>
		/// Maps the stored enum to its option object on read and back to the enum on write.
		/// </summary>
		public OrientationDataTypeVM orientationDataType
		{
			get => EnumViewModel<eOrientationDataType, OrientationDataTypeVM>.FromEnumValue(newData.OrientationDataType);
			set
			{
				// The dependent notifications below run on every assignment, even when SetProperty
				// finds the same value.
				this.SetProperty(newData.OrientationDataType, value.enumValue, newData,
					(m, v) => newData.OrientationDataType = v);
				// When the new type has no survey data and the survey tab was open, the view switches
				// to the traverse tab.
				if (!value.hasSurveyData && SurveyDataTabSelected)
				{
					SurveyDataTabSelected = false; 
					TraverseTabSelected = true;
				}
				// Discontinuity headers and the X/Y/Z versus Distance visibility depend on the
				// data type, so they are refreshed here. The convention lists, the visibility flag
				// and the traverse grid rows are raised because they are all derived from the new
				// type.
				UpdateDiscontinuityColumnHeaders();
				OnPropertyChanged(nameof(IsOrientationConventionVisible));
				OnPropertyChanged(nameof(orientationConventions));
				OnPropertyChanged(nameof(discontinuityOrientationConventions));
				OnPropertyChanged(nameof(dataGridItems));
			}
		}

		/// <summary>The conventions the data type allows for its traverses, offered for orientationConvention.</summary>
		public IEnumerable<OrientationConventionVM> orientationConventions => orientationDataType.ConventionsForTraverse;

		/// <summary>The conventions the data type allows for its discontinuities, offered for discontinuityOrientationConvention.</summary>
		public IEnumerable<OrientationConventionVM> discontinuityOrientationConventions => orientationDataType.ConventionsForDiscontinuity;

		/// <summary>
		/// A null selection is stored as DipDipDirectionOrientation rather than rejected.
		/// dataGridItems is raised because the traverse angle rows are built from this convention.
		/// </summary>
		public OrientationConventionVM orientationConvention
		{
			get => EnumViewModel<eOrientationConvention, OrientationConventionVM>.FromEnumValue(newData.OrientationConvention);
			set
			{
				this.SetProperty(newData.OrientationConvention, value?.enumValue ?? eOrientationConvention.DipDipDirectionOrientation, newData,
					(m, v) => newData.OrientationConvention = v);
				OnPropertyChanged(nameof(dataGridItems));
			}
		}

		/// <summary>
		/// Drives the discontinuity Orient1 and Orient2 headers, so they are refreshed after each
		/// assignment. A null value falls back to DipDipDirectionOrientation.
		/// </summary>
		public OrientationConventionVM discontinuityOrientationConvention
		{
			get => EnumViewModel<eOrientationConvention, OrientationConventionVM>.FromEnumValue(newData.DiscontinuityOrientationConvention);
			set
			{
				this.SetProperty(newData.DiscontinuityOrientationConvention, value?.enumValue ?? eOrientationConvention.DipDipDirectionOrientation, newData,
					(m, v) => newData.DiscontinuityOrientationConvention = v);
					UpdateDiscontinuityColumnHeaders();
			}
		}

		/// <summary>
		/// True only for the planar mapping data type.
		/// </summary>
		public bool IsOrientationConventionVisible => orientationDataType == OrientationDataTypeVM.PlanarMapping;

		/// <summary>
		/// Records the current tab flags so that RestoreTabSelection can bring one of them back
		/// later.
		/// </summary>
		public void SaveTabSelection()
		{
			old_surveyDataTabSelected = SurveyDataTabSelected;
			old_traverseTabSelected = TraverseTabSelected;
			old_discontinuitiesTabSelected = DiscontinuitiesTabSelected;
		}

		/// <summary>
		/// Picks the first saved flag in the order traverse, survey, discontinuities and sets only
		/// that tab, so traverse wins if several were saved as true. The saved flags are then
		/// cleared, so a second restore with no save in between changes nothing.
		/// </summary>
		public void RestoreTabSelection()
		{
			if (old_traverseTabSelected)
			{
				TraverseTabSelected = true;
			}
			else if (old_surveyDataTabSelected)
			{
				SurveyDataTabSelected = true;
			}
			else if (old_discontinuitiesTabSelected)
			{
				DiscontinuitiesTabSelected = true;
			}

			old_traverseTabSelected = old_surveyDataTabSelected = old_discontinuitiesTabSelected = false;
		}

		/// <summary>
		/// The three geographic values read and write newData.GlobalPosition directly, so it must
		/// not be null.
		/// </summary>
		public double GCS_Longitude
		{
			get => newData.GlobalPosition.Longitude;
			set => this.SetProperty(newData.GlobalPosition.Longitude, value, newData,
				(m, v) => newData.GlobalPosition.Longitude = v);
		}

		public double GCS_Latitude
		{
			get => newData.GlobalPosition.Latitude;
			set => this.SetProperty(newData.GlobalPosition.Latitude, value, newData,
				(m, v) => newData.GlobalPosition.Latitude = v);
		}

		public double GCS_Elevation
		{
			get => newData.GlobalPosition.Elevation;
			set => this.SetProperty(newData.GlobalPosition.Elevation, value, newData,
				(m, v) => newData.GlobalPosition.Elevation = v);
		}

		/// <summary>
		/// Local X, Y and Z share one LocalPosition object. Clearing any of them sets the whole
		/// position to null, so all three then read null. Setting any of them while the position is
		/// null first creates a new Vector3; for example, with no position, LocalY = 5 creates the
		/// vector and sets Y to 5, and X and Z then read whatever the new vector holds. All three
		/// are raised each time because one change can affect the others.
		/// </summary>
		public double? LocalX
		{
			get => newData?.LocalPosition?.X;
			set
			{
				// These setters do not go through SetProperty, so PropertyChanged, and with it the
				// edited event, is raised even when the value is unchanged.
				if (value == null)
				{
					newData.LocalPosition = null;
					OnPropertyChanged(nameof(LocalX));
					OnPropertyChanged(nameof(LocalY));
					OnPropertyChanged(nameof(LocalZ));
					return;
				}
				(newData.LocalPosition ??= new DipsAPI.CoreTypes.Vector3()).X = value.Value;
				OnPropertyChanged(nameof(LocalX));
				OnPropertyChanged(nameof(LocalY));
				OnPropertyChanged(nameof(LocalZ));
			}
		}

		public double? LocalY
		{
			get => newData?.LocalPosition?.Y;
			set
			{
				if (value == null)
				{
					newData.LocalPosition = null;
					OnPropertyChanged(nameof(LocalX));
					OnPropertyChanged(nameof(LocalY));
					OnPropertyChanged(nameof(LocalZ));
					return;
				}
				(newData.LocalPosition ??= new DipsAPI.CoreTypes.Vector3()).Y = value.Value;
				OnPropertyChanged(nameof(LocalX));
				OnPropertyChanged(nameof(LocalY));
				OnPropertyChanged(nameof(LocalZ));
			}
		}

		public double? LocalZ
		{
			get => newData?.LocalPosition?.Z;
			set
			{
				if (value == null)
				{
					newData.LocalPosition = null;
					OnPropertyChanged(nameof(LocalX));
					OnPropertyChanged(nameof(LocalY));
					OnPropertyChanged(nameof(LocalZ));
					return;
				}
				(newData.LocalPosition ??= new DipsAPI.CoreTypes.Vector3()).Z = value.Value;
				OnPropertyChanged(nameof(LocalX));
				OnPropertyChanged(nameof(LocalY));
				OnPropertyChanged(nameof(LocalZ));
			}
		}
		[RangeClusive(0, double.MaxValue)]
		public double Depth
		{
			get => newData.Depth;
			set => this.SetProperty(newData.Depth, value, newData,
				(m, v) => newData.Depth = v); }

		public string Comments
		{
			get => newData.Comments;
			set => this.SetProperty(newData.Comments, value, newData,
				(m, v) => newData.Comments = v);
		}

		/// <summary>
		/// Created once in the constructor from the model's angles. Their values return to the
		/// model only in UpdateModelFromCurrentVMState.
		/// </summary>
		public AngleVM Orient1 { get; }
		public AngleVM Orient2 { get; }
		public AngleVM Orient3 { get; }
		public AngleVM Declination { get; }

		/// <summary>
		/// Converts between the stored desurvey enum and its option object; deSurveyOptions lists
		/// every option for the picker.
		/// </summary>
		public DeSurveyOptionVM DeSurveyOption
		{
			get => EnumViewModel<eDeSurveryOption, DeSurveyOptionVM>.FromEnumValue(newData.DeSurveyOption);
			set => this.SetProperty(newData.DeSurveyOption, value.enumValue, newData, (m, v) => newData.DeSurveyOption = v);
		}

		public IEnumerable<DeSurveyOptionVM> deSurveyOptions => EnumViewModel<eDeSurveryOption, DeSurveyOptionVM>.AllOptions;

		/// <summary>
		/// Category that groups the declination row and the traverse angle rows in the property
		/// grid.
		/// </summary>
		static string traverseFormatHeader = "Traverse format";
		/// <summary>
		/// Builds the angle rows for a traverse convention. Orient1 is always added, and Orient2
		/// and Orient3 only when the convention has them, so a convention with hasOrient2 but not
		/// hasOrient3 gives two rows. Each setter parses the text and keeps the old value when
		/// parsing fails.
		/// </summary>
		IList<DataGridItem> GetDataGridItemsForOrientationConvention(OrientationConventionVM oc)
		{
			List<DataGridItem> ret = [
				new DataGridItem(AddAngleUnit(oc.Orient1Name), this, nameof(Orient1),
					traverseFormatHeader,
					val => { if (double.TryParse(val as string, out var d)) { Orient1.AngleDegrees = d; }; },
					() => Orient1.AngleDegrees
				)
			];
			if (oc.hasOrient2)
			{
				ret.Add(new DataGridItem(AddAngleUnit(oc.Orient2Name), this, nameof(Orient2),
					traverseFormatHeader,
					val => { if (double.TryParse(val as string, out var d)) { Orient2.AngleDegrees = d; }; },
					() => Orient2.AngleDegrees
				));
			}
			if (oc.hasOrient3)
			{
				ret.Add(new DataGridItem(AddAngleUnit(oc.Orient3Name), this, nameof(Orient3),
					traverseFormatHeader,
					val => { if (double.TryParse(val as string, out var d)) { Orient3.AngleDegrees = d; }; },
					() => Orient3.AngleDegrees
				));
			}
			return ret;
		}

		/// <summary>
		/// Adds the degree unit to the label through LabelHelper.
		/// </summary>
		string AddAngleUnit(string input) => LabelHelper.CreateLabelWithUnit(input, DataFormats.AngleDegree.Name, true);

		/// <summary>
		/// Builds a new list on every read, so raising PropertyChanged for dataGridItems is what
		/// makes the view pick up new labels, units or rows. Each DataGridItem takes a label, this
		/// object, a property name, a category, a text setter and a getter; some also take a
		/// validator that returns an error message or null.
		/// </summary>
		public List<DataGridItem> dataGridItems
		{
			get
			{
				List<DataGridItem> ret = new List<DataGridItem>();
				ret.Add(new DataGridItem(AddAngleUnit("Declination"), this, nameof(Declination.AngleDegreesAllowNegative),
					traverseFormatHeader,
					val => { if (double.TryParse(val as string, out var d)) { Declination.AngleDegreesAllowNegative = d; }; },
					() => Declination.AngleDegreesAllowNegative,
						(val) =>
						{
							// A blank entry is not flagged, and it also leaves the value unchanged
							// because the setter's parse fails. Otherwise the text must parse and
							// lie in -360 to 360 inclusive: '360' passes, '361' gets the range
							// message and 'abc' the numeric message.
							if (val is string str && string.IsNullOrWhiteSpace(str))
							{
								return null;
							}
							if (!double.TryParse(val?.ToString(), out var dec))
							{
								return "Value must be numeric";
							}
							return dec < -360 || dec > 360 ? "Declination must be between -360 and 360" : null;
						}
				));
				// Traverse angle rows appear only when the data type allows at least one traverse
				// convention.
				if (orientationDataType.ConventionsForTraverse.Any())
				{
					ret.AddRange(GetDataGridItemsForOrientationConvention(orientationConvention));
				}

				var gcsCategory = "Geographic coordinate system";
				ret.Add(new DataGridItem(AddAngleUnit("Longitude"), this, nameof(GCS_Longitude), gcsCategory,
					val => { if (double.TryParse(val as string, out var d)) { GCS_Longitude = d;}; },
					() => GCS_Longitude,
					(val) =>
					{
						// Same pattern as declination with a range of -180 to 180 inclusive; for
						// example '-181' is rejected and '180' accepted.
						if (val is string str && string.IsNullOrWhiteSpace(str))
						{
							return null;
						}
						if (!double.TryParse(val?.ToString(), out var dec))
						{
							return "Value must be numeric";
						}
						return dec < -180 || dec > 180 ? "Longitude must be between -180 and 180" : null;
					}));
				ret.Add(new DataGridItem(AddAngleUnit("Latitude"), this, nameof(GCS_Latitude), gcsCategory,
					val => { if (double.TryParse(val as string, out var d)) { GCS_Latitude = d; }; },
					() => GCS_Latitude,
					(val) =>
					{
						// Latitude allows -90 to 90 inclusive, so '91' is rejected and '-90'
						// accepted.
						if (val is string str && string.IsNullOrWhiteSpace(str))
						{
							return null;
						}
						if (!double.TryParse(val?.ToString(), out var dec))
						{
							return "Value must be a valid number";
						}
						return dec < -90 || dec > 90 ? "Latitude must be between -90 and 90": null;
					}));
				// Elevation and the local coordinates have no validator. Their labels carry the
				// current traverse unit names, which is why DefineUnitsTraverse raises
				// dataGridItems.
				ret.Add(new DataGridItem(LabelHelper.CreateLabelWithUnit("Elevation", TraverseElevationUnit.Name, true), this, nameof(GCS_Elevation), gcsCategory, 
					val => { if (double.TryParse(val as string, out var d)) { GCS_Elevation = d; }; },
					() => GCS_Elevation));

				var lcsCategory = "Local coordinates";
				ret.Add(new DataGridItem(LabelHelper.CreateLabelWithUnit("X", TraverseXYZUnit.Name, true), this, nameof(LocalX), lcsCategory,
					val => { if (double.TryParse(val as string, out var d)) { LocalX = d; }; },
					() => LocalX));
				ret.Add(new DataGridItem(LabelHelper.CreateLabelWithUnit("Y", TraverseXYZUnit.Name, true), this, nameof(LocalY), lcsCategory,
					val => { if (double.TryParse(val as string, out var d)) { LocalY = d; }; },
					() => LocalY));
				ret.Add(new DataGridItem(LabelHelper.CreateLabelWithUnit("Z", TraverseXYZUnit.Name, true), this, nameof(LocalZ), lcsCategory,
					val => { if (double.TryParse(val as string, out var d)) { LocalZ = d; }; },
					() => LocalZ));
				// Depth is shown only for the three linear data types: scanline, borehole
				// televiewer and oriented core.
				if (orientationDataType == OrientationDataTypeVM.LinearScanline || orientationDataType == OrientationDataTypeVM.LinearBoreholeTeleviewer || orientationDataType == OrientationDataTypeVM.LinearBoreholeOrientedCore)
				{
					ret.Add(new DataGridItem(LabelHelper.CreateLabelWithUnit("Depth", TraverseDepthUnit.Name, true), this, nameof(Depth), lcsCategory,
						val => { if (double.TryParse(val as string, out var d)) { Depth = d; }; },
						() => Depth));
				}

				var cCategory = "Comments";
				// A null text is stored as an empty string.
				ret.Add(new DataGridItem("Comment", this, nameof(Comments), cCategory,
					val => { Comments = (val as string ?? string.Empty); },
					() => Comments));

				return ret;
			}
		}

		/// <summary>
		/// Type models that the unit properties below pick their formatters from; all seven are the
		/// length type.
		/// </summary>
		public DataDescriptors.IDataTypeModel<double> TraverseElevationDataType = DataTypes.LengthTypeModel;
		public DataDescriptors.IDataTypeModel<double> TraverseXYZDataType = DataTypes.LengthTypeModel;
		public DataDescriptors.IDataTypeModel<double> TraverseDepthDataType = DataTypes.LengthTypeModel;
		public DataDescriptors.IDataTypeModel<double> SurveyDistanceDataType = DataTypes.LengthTypeModel;
		public DataDescriptors.IDataTypeModel<double> DiscontinuityDistanceDataType = DataTypes.LengthTypeModel;
		public DataDescriptors.IDataTypeModel<double> DiscontinuityXYZDataType = DataTypes.LengthTypeModel;
		public DataDescriptors.IDataTypeModel<double> DiscontinuityPersistenceDataType = DataTypes.LengthTypeModel;

		/// <summary>
		/// Backing fields for the unit properties; the constructor sets each one through its
		/// property.
		/// </summary>
		IDataFormatterModel<double> traverseElevationUnit;
		IDataFormatterModel<double> traverseXYZUnit;
		IDataFormatterModel<double> traverseDepthUnit;
		IDataFormatterModel<double> surveyDistanceUnit;
		IDataFormatterModel<double> discontinuityDistanceUnit;
		IDataFormatterModel<double> discontinuityXYZUnit;
		IDataFormatterModel<double> discontinuityPersistenceUnit;

		/// <summary>
		/// Each unit setter keeps the formatter model here and writes its plain formatter into
		/// newData at once. None of them raises PropertyChanged, so code that changes units raises
		/// the edited event or dataGridItems itself.
		/// </summary>
		public IDataFormatterModel<double> TraverseElevationUnit
		{
			get => traverseElevationUnit;
			set { traverseElevationUnit = value; newData.TraverseElevationUnit = value.Formatter; }
		}
		public IDataFormatterModel<double> TraverseXYZUnit
		{
			get => traverseXYZUnit;
			set { traverseXYZUnit = value; newData.TraverseXYZUnit = value.Formatter; }
		}
		public IDataFormatterModel<double> TraverseDepthUnit
		{
			get => traverseDepthUnit;
			set { traverseDepthUnit = value; newData.TraverseDepthUnit = value.Formatter; }
		}
		/// <summary>
		/// Also puts the unit name on the survey Distance column so its header shows the unit.
		/// </summary>
		public IDataFormatterModel<double> SurveyDistanceUnit
		{
			get => surveyDistanceUnit;
			set { surveyDistanceUnit = value; newData.SurveyDistanceUnit = value.Formatter; surveyDistanceColumn.Unit = value.Name; }
		}
		public IDataFormatterModel<double> DiscontinuityDistanceUnit
		{
			get => discontinuityDistanceUnit;
			set { 
				discontinuityDistanceUnit = value; 
				newData.DiscontinuityDistanceUnit = value.Formatter; 
				DistanceColumn.Unit = value.Name; 
			}
		}
		/// <summary>
		/// One XYZ unit applies to all three coordinate columns.
		/// </summary>
		public IDataFormatterModel<double> DiscontinuityXYZUnit
		{
			get => discontinuityXYZUnit;
			set
			{
				discontinuityXYZUnit = value;
				newData.DiscontinuityXYZUnit = value.Formatter;
				XColumn.Unit = value.Name;
				YColumn.Unit = value.Name;
				ZColumn.Unit = value.Name;
			}
		}
		public IDataFormatterModel<double> DiscontinuityPersistenceUnit
		{
			get => discontinuityPersistenceUnit;
			set { 
				discontinuityPersistenceUnit = value; 
				newData.DiscontinuityPersistenceUnit = value.Formatter; 
				persistanceColumn.Unit = value.Name; }
		}

		/// <summary>
		/// New discontinuity rows should be built here, because this is where their cell edits are
		/// hooked to the edited event. Adding the row to the collection then counts as an edit
		/// through CollectionChanged.
		/// </summary>
		public DiscontinuityVM BuildNewDiscontinuotyVM()
		{
			var row = new DiscontinuityVM(DiscontinuityCustomColumnModel);
			row.PropertyChanged += PropertyChangedPassing;
			return row;
		}

		public SurveyDataVM BuildNewSurveyVM()
		{
			var row = new SurveyDataVM(SurveyDataCustomColumnModel);
			row.PropertyChanged += PropertyChangedPassing;
			return row;
		}

		/// <summary>
		/// The constructor stores an ObservableCollection here, and its adds and removals count as
		/// edits.
		/// </summary>
		public IList<DiscontinuityVM> DiscontinutiyDatas { get; }

		/// <summary>
		/// Holds the fixed columns first and then one column per custom column, in the order
		/// InitDiscontinuityColumns builds them. Adds and removals count as edits.
		/// </summary>
		public ObservableCollection<ColumnVM> DiscontinutiyColumns { get; private set; }

		public partial class ColumnVM : ObservableObject
		{
			/// <summary>
			/// These are flags and can be combined: NonNegative | Required has the value 3, as on
			/// the quantity column.
			/// </summary>
			[Flags]
			public enum eColumnRulesRequirements
			{
				None = 0,
				NonNegative = 1 << 0,
				Required = 1 << 1,
            }

            /// <summary>
            /// Delete and rename commands are passed only for custom columns; fixed columns leave
            /// them null.
            /// </summary>
            public ColumnVM(string fn, eDataType dataType, eColumnRulesRequirements extraRequirements = eColumnRulesRequirements.None, ICommand DeleteColumnCommand = null, ICommand RenameColumnCommand = null)
			{
				this.fieldName = fn;
				this.extraRequirements = extraRequirements;
				this.DataType = dataType;
				this.DeleteColumnCommand = DeleteColumnCommand;
				this.RenameColumnCommand = RenameColumnCommand;
			}

            [ObservableProperty]
			bool isVisible;
            [ObservableProperty]
            bool isCustomColumn;

            public eDataType DataType { get; }
			public eColumnRulesRequirements extraRequirements;
			string fieldName;
			/// <summary>
			/// The name the view binds the column's cells to.
			/// </summary>
			public string FieldName {
				get => fieldName;
				set { fieldName = value; OnPropertyChanged(nameof(FieldName)); }
			}
			string header;
			public string Header { 
				get => header;
				set { header = value; OnPropertyChanged(nameof(Header)); OnPropertyChanged(nameof(HeaderWithUnit)); } 
			}
			string unit;
			public string Unit
			{
				get => unit;
				set { unit = value; OnPropertyChanged(nameof(Unit)); OnPropertyChanged(nameof(HeaderWithUnit)); }
			}
			/// <summary>
			/// Recomputed on each read. The Header and Unit setters both raise it, so the combined
			/// label refreshes when either one changes.
			/// </summary>
			public string HeaderWithUnit => LabelHelper.CreateLabelWithWrappedUnit(header, unit);
			public ICommand DeleteColumnCommand { get; }
			public ICommand RenameColumnCommand { get; }

		}

		/// <summary>
		/// Pairs a custom column's ColumnVM with its format and its position in the
		/// CustomColumnModel. SetColumn and RemoveColumn are called with indexInModel, so it must
		/// match the model's order.
		/// </summary>
		class CustomColumnHelper
		{
			public int indexInModel;
			public readonly ColumnVM ColVM;
			FullDataFormat fdf;
			public CustomColumnHelper(ColumnVM ColVM, FullDataFormat fdf,int indexInModel)
			{
				this.ColVM = ColVM;
				this.fdf = fdf;
				this.indexInModel = indexInModel;
				// Assigning through the property after setting the field runs the setter, so the
				// ColumnVM takes its field name, header and unit from the format right away.
				this.FullDataFormat = fdf;
			}
			public FullDataFormat FullDataFormat {
				get => fdf;
				set {
					fdf = value;
					// Any format change, such as a rename or a unit change, rewrites the binding
					// name, header and unit together.
					ColVM.FieldName = BindingStyleDynamicObjectCustomDataHelper.GetMemberNameForDescriptor(fdf.Descriptor);
					ColVM.Header = fdf.Descriptor.DataName.DataName;
					ColVM.Unit = value.Format.DataFormat;
				}
			}
		}

		/// <summary>
		/// Kept in the same order as the custom columns in DiscontinuityCustomColumnModel.
		/// </summary>
		List<CustomColumnHelper> discontinuityCustomColumnHelperList = new();

		/// <summary>
		/// Fixed discontinuity columns. Their orient headers come from
		/// UpdateDiscontinuityColumnHeaders and the length units from the unit setters.
		/// </summary>
		ColumnVM orient1Column = new ColumnVM("Orient1", eDataType.Double, ColumnVM.eColumnRulesRequirements.Required) { Unit = "°" };
		ColumnVM orient2Column = new ColumnVM("Orient2", eDataType.Double, ColumnVM.eColumnRulesRequirements.Required) { Unit = "°" };
		ColumnVM quantityColumn = new ColumnVM("Quantity", eDataType.Integer, ColumnVM.eColumnRulesRequirements.NonNegative | ColumnVM.eColumnRulesRequirements.Required) { Header = "Quantity" };
		ColumnVM XColumn = new ColumnVM("X", eDataType.Length, ColumnVM.eColumnRulesRequirements.None) { Header = "X (East)" };
		ColumnVM YColumn = new ColumnVM("Y", eDataType.Length, ColumnVM.eColumnRulesRequirements.None) { Header = "Y (North)" };
		ColumnVM ZColumn = new ColumnVM("Z", eDataType.Length, ColumnVM.eColumnRulesRequirements.None) { Header = "Z (Elev.)" };
		ColumnVM DistanceColumn = new ColumnVM("Distance", eDataType.Length, ColumnVM.eColumnRulesRequirements.NonNegative) { Header = "Distance" };
		ColumnVM persistanceColumn = new ColumnVM("Persistance", eDataType.Length, ColumnVM.eColumnRulesRequirements.NonNegative) { Header = "Persistence" };

		/// <summary>
		/// Refuses the new column in two cases. One is when any data set returned by getAllInSet
		/// already has a custom column with the same name but a different data type. The other is
		/// when this data set already has a column with an equal descriptor. For example, with
		/// 'Roughness' as Double in another set, adding 'Roughness' as String is refused, while
		/// 'Roughness' as Double is allowed unless this set already has it. Otherwise the format is
		/// added to the model first, and the index it returns is stored in the helper.
		/// </summary>
		void AddNewDiscontinutyCustomColumn(FullDataFormat fdf)
		{
			var allFormats = getAllInSet?.Invoke().SelectMany(x => x.discontinuityCustomColumnHelperList.Select(a => a.FullDataFormat));
			if (allFormats.Any(x => x.Descriptor.DataName == fdf.Descriptor.DataName && x.Descriptor.DataType != fdf.Descriptor.DataType))
			{
				dialogLauncher.ShowErrorMessageBox("New Colunm Uniqueness", "An existing custom column shares the same name, but has a different data type");
				return;
			}
            if (discontinuityCustomColumnHelperList.Any(x => x.FullDataFormat.Descriptor.Equals(fdf.Descriptor)))
            {
                dialogLauncher.ShowErrorMessageBox("New Colunm Uniqueness", "This column already exists in this traverse");
                return;
            }
            int i = DiscontinuityCustomColumnModel.AddColumn(fdf);
			var cVm = new ColumnVM(BindingStyleDynamicObjectCustomDataHelper.GetMemberNameForDescriptor(fdf.Descriptor), fdf.Descriptor.DataType, ColumnVM.eColumnRulesRequirements.None, DeleteDiscontinuityCustomColumnCommand, RenameDiscontinuityCustomColumnCommand) { Header = fdf.Descriptor.DataName.DataName, IsVisible = true, IsCustomColumn = true };
			var helper = new CustomColumnHelper(cVm, fdf,i);
			discontinuityCustomColumnHelperList.Add(helper);
			DiscontinutiyColumns.Add(cVm);
		}

		/// <summary>
		/// Used while loading, when the format is already in the model, so nothing is added there;
		/// colIndex is the format's position among the model's ColumnFormats.
		/// </summary>
		void InitExistingDiscontinutyCustomColumn(FullDataFormat fdf,int colIndex)
		{
			var cVm = new ColumnVM(BindingStyleDynamicObjectCustomDataHelper.GetMemberNameForDescriptor(fdf.Descriptor), fdf.Descriptor.DataType, ColumnVM.eColumnRulesRequirements.None, DeleteDiscontinuityCustomColumnCommand, RenameDiscontinuityCustomColumnCommand) { Header = fdf.Descriptor.DataName.DataName, IsVisible = true, IsCustomColumn = true };
			var helper = new CustomColumnHelper(cVm, fdf, colIndex);
			discontinuityCustomColumnHelperList.Add(helper);
			DiscontinutiyColumns.Add(cVm);
		}
		/// <summary>
		/// The fixed columns come first in this order, then one column for each stored custom
		/// format, numbered 0, 1, 2 and so on to match the model.
		/// </summary>
		void InitDiscontinuityColumns()
		{
			DiscontinutiyColumns = new ObservableCollection<ColumnVM>() { orient1Column, orient2Column, quantityColumn, XColumn, YColumn, ZColumn, DistanceColumn, persistanceColumn };
			int i = 0;
			foreach (var fdf in DiscontinuityCustomColumnModel.ColumnFormats)
			{
				InitExistingDiscontinutyCustomColumn(fdf, i++);
			}

			UpdateDiscontinuityColumnHeaders();
		}

		/// <summary>
		/// The orient headers follow the discontinuity convention. X, Y and Z are shown exactly
		/// when Distance is hidden, depending on whether the data type has a discontinuity
		/// distance.
		/// </summary>
		void UpdateDiscontinuityColumnHeaders()
		{
			orient1Column.IsVisible = true;
			orient1Column.Header = discontinuityOrientationConvention.Orient1Name;
			orient2Column.IsVisible = true;
			orient2Column.Header = discontinuityOrientationConvention.Orient2Name;
			quantityColumn.IsVisible = true;

			XColumn.IsVisible = !orientationDataType.hasDiscontinuityDistance;
			YColumn.IsVisible = !orientationDataType.hasDiscontinuityDistance;
			ZColumn.IsVisible = !orientationDataType.hasDiscontinuityDistance;
			DistanceColumn.IsVisible = orientationDataType.hasDiscontinuityDistance;
			persistanceColumn.IsVisible = true;
		}

		public ObservableCollection<SurveyDataVM> SurveyDatas { get; }
		public ObservableCollection<ColumnVM> SurveyColumns { get; private set; }

		/// <summary>
		/// Fixed survey columns; their distance unit comes from SurveyDistanceUnit.
		/// </summary>
		ColumnVM surveyTrendColumn = new ColumnVM("Trend", eDataType.Double, ColumnVM.eColumnRulesRequirements.Required) { Header = "Trend", Unit = "°", IsVisible = true };
		ColumnVM surveyPlungeColumn = new ColumnVM("Plunge", eDataType.Double, ColumnVM.eColumnRulesRequirements.Required) { Header = "Plunge", Unit = "°", IsVisible = true };
		ColumnVM surveyDistanceColumn = new ColumnVM("Distance", eDataType.Length, ColumnVM.eColumnRulesRequirements.NonNegative | ColumnVM.eColumnRulesRequirements.Required) { Header = "Distance", IsVisible = true };


		/// <summary>
		/// Kept in the same order as the custom columns in SurveyDataCustomColumnModel.
		/// </summary>
		List<CustomColumnHelper> surveryCustomColumnHelperList = new List<CustomColumnHelper>();
		/// <summary>
		/// Adds the format to the survey column model and a matching grid column. Survey custom
		/// columns get only a delete command, so their RenameColumnCommand stays null.
		/// </summary>
		void AddNewSurveyCustomColumn(FullDataFormat fdf)
		{
			int i = SurveyDataCustomColumnModel.AddColumn(fdf);
			var cVm = new ColumnVM(BindingStyleDynamicObjectCustomDataHelper.GetMemberNameForDescriptor(fdf.Descriptor), fdf.Descriptor.DataType, ColumnVM.eColumnRulesRequirements.None, DeleteSurveyCustomColumnCommand) { Header = fdf.Descriptor.DataName.DataName, IsVisible = true, IsCustomColumn = true };
			var helper = new CustomColumnHelper(cVm, fdf, i);
			surveryCustomColumnHelperList.Add(helper);
			SurveyColumns.Add(cVm);
		}

		void InitExistingSurveyCustomColumn(FullDataFormat fdf,int colIndex)
		{
			var cVm = new ColumnVM(BindingStyleDynamicObjectCustomDataHelper.GetMemberNameForDescriptor(fdf.Descriptor), fdf.Descriptor.DataType, ColumnVM.eColumnRulesRequirements.None, DeleteSurveyCustomColumnCommand) { Header = fdf.Descriptor.DataName.DataName, IsVisible = true, IsCustomColumn = true };
			var helper = new CustomColumnHelper(cVm, fdf, colIndex);
			surveryCustomColumnHelperList.Add(helper);
			SurveyColumns.Add(cVm);
		}

		/// <summary>
		/// The fixed survey columns come first, then the stored custom formats numbered from 0.
		/// </summary>
		void InitSurveyColumns()
		{

			SurveyColumns = new ObservableCollection<ColumnVM>() { surveyTrendColumn, surveyPlungeColumn, surveyDistanceColumn };
			int i = 0;
			foreach (var fdf in SurveyDataCustomColumnModel.ColumnFormats)
			{
				InitExistingSurveyCustomColumn(fdf,i++);
			}
		}

		/// <summary>
		/// Called once by the constructor, after both column models exist.
		/// </summary>
		void InitAllColumns()
		{
			InitDiscontinuityColumns();
			InitSurveyColumns();
		}

		/// <summary>
		/// Units dialog for discontinuities. Entries 0 to 2 are distance, persistence and XYZ,
		/// followed by one entry per custom column in helper list order. After OK the read-back
		/// walks the list in the same order, so with two custom columns t runs from 0 to 4. Each
		/// custom column is rebuilt with its old name and the data type of the chosen format,
		/// written into the model at its index and passed to the helper, which refreshes the header
		/// and unit. The edited event is raised here because the unit setters raise no
		/// PropertyChanged.
		/// </summary>
		[RelayCommand]
		void DefineUnitsDiscontinuities()
		{
			string dataType = "traverse";
            List<DataFormatEditVM> units = new() { new DataFormatEditVM("Distance Units", DiscontinuityDistanceUnit), new DataFormatEditVM("Persistance Units", DiscontinuityPersistenceUnit), new DataFormatEditVM("XYZ Units", DiscontinuityXYZUnit) };

            foreach (CustomColumnHelper helper in discontinuityCustomColumnHelperList)
			{
				//For the columns, send all data types as an option. We will filter out the ones that don't apply when the user goes to edit the data formatter
				units.Add(new DataFormatEditVM(helper.FullDataFormat, DataTypes.AllDataTypeModels));
            }

			DefineUnitsVM odw = new DefineUnitsVM(units);
			odw.Note = $"Define units for the parameters in your {dataType} data.";
			dialogLauncher.ShowDialog(odw, true);
			if (odw.DialogResult)
			{
				int t = 0;
				DiscontinuityDistanceUnit = units[t++].SelectedDataFormat as IDataFormatterModel<double>;
                DiscontinuityPersistenceUnit = units[t++].SelectedDataFormat as IDataFormatterModel<double>;
				DiscontinuityXYZUnit = units[t++].SelectedDataFormat as IDataFormatterModel<double>;
				foreach (CustomColumnHelper helper in discontinuityCustomColumnHelperList)
				{
					IDataFormatterModel format = units[t++].SelectedDataFormat;
					var id = helper.FullDataFormat.Descriptor.DataName;
					var fdf = new FullDataFormat { Descriptor = new DataDescriptor(id, format.OwningTypeModel.DataType), Format = format.Formatter };
					this.DiscontinuityCustomColumnModel.SetColumn(helper.indexInModel, fdf);
					helper.FullDataFormat = fdf;
				}
				AtFirstIWasUnEditedButIHaveSinceBecomeEditedAndWouldLikeFolksToKnowAboutThatFact?.Invoke();
			}
		}

		/// <summary>
		/// Same scheme for survey data, with distance at entry 0. The dialog list is built from
		/// ColumnFormats but read back through surveryCustomColumnHelperList, so the two must stay
		/// in the same order.
		/// </summary>
		[RelayCommand]
		void DefineUnitsSurvey()
		{
			string dataType = "Survey Data";
			List<DataFormatEditVM> units = new() { new DataFormatEditVM("Distance Units", SurveyDistanceUnit) };

			foreach (FullDataFormat fdf in this.SurveyDataCustomColumnModel.ColumnFormats)
			{
                //For the columns, send all data types as an option. We will filter out the ones that don't apply when the user goes to edit the data formatter
                units.Add(new DataFormatEditVM(fdf, DataTypes.AllDataTypeModels));
            }

			DefineUnitsVM odw = new DefineUnitsVM(units);
			odw.Note = $"Define units for the parameters in your {dataType} data.";
			dialogLauncher.ShowDialog(odw, true);
			if (odw.DialogResult)
			{
				int t = 0;
				SurveyDistanceUnit = units[t++].SelectedDataFormat as IDataFormatterModel<double>;

				foreach (CustomColumnHelper helper in surveryCustomColumnHelperList)
				{
					IDataFormatterModel format = units[t++].SelectedDataFormat;
					var id = helper.FullDataFormat.Descriptor.DataName;
					var fdf = new FullDataFormat { Descriptor = new DataDescriptor(id, format.OwningTypeModel.DataType), Format = format.Formatter };
					this.SurveyDataCustomColumnModel.SetColumn(helper.indexInModel,fdf);
					helper.FullDataFormat = fdf;
				}
				AtFirstIWasUnEditedButIHaveSinceBecomeEditedAndWouldLikeFolksToKnowAboutThatFact?.Invoke();
			}
		}

		/// <summary>
		/// Fixed entries 0 to 2 are elevation, XYZ and depth. Raising dataGridItems rebuilds the
		/// traverse grid so its labels show the new units.
		/// </summary>
		[RelayCommand]
		void DefineUnitsTraverse()
		{
			string dataType = "traverse";
			List<DataFormatEditVM> units = new() { new DataFormatEditVM("Elevation Units", TraverseElevationUnit), new DataFormatEditVM("XYZ Units", TraverseXYZUnit), new DataFormatEditVM("Depth Units", TraverseDepthUnit) };
			DefineUnitsVM odw = new DefineUnitsVM(units);
			odw.Note = $"Define units for the parameters in your {dataType} data.";
			dialogLauncher.ShowDialog(odw, true);
			if (odw.DialogResult)
			{
				TraverseElevationUnit = units[0].SelectedDataFormat as IDataFormatterModel<double>;
				TraverseXYZUnit = units[1].SelectedDataFormat as IDataFormatterModel<double>;
				TraverseDepthUnit = units[2].SelectedDataFormat as IDataFormatterModel<double>;
				OnPropertyChanged("dataGridItems");
			}
		}
		/// <summary>
		/// Adds a new discontinuity custom column. The dialog starts from a String column named
		/// CustomColumn, and the result on OK goes through the uniqueness checks in
		/// AddNewDiscontinutyCustomColumn.
		/// </summary>
		[RelayCommand]
		void RenameDiscontinuityColumn()
		{
			string defaultName = "CustomColumn";
			var fdf = new FullDataFormat
            {
                Descriptor = new DataDescriptor(defaultName, eDataType.String),
                Format = new DataFormatter()
            };
			var dialog = new RenameColumnUCVM(defaultName, new DataFormatEditVM(fdf, DataTypes.AllDataTypeModels));
			dialogLauncher.ShowDialog(dialog, true);
			if (dialog.DialogResult)
			{
				var newFdf = dialog.BuildFullDataFormat();
				AddNewDiscontinutyCustomColumn(newFdf);
			}
		}

		/// <summary>
		/// Adds a new survey custom column from a dialog that starts with a String column named
		/// CustomColumn.
		/// </summary>
		[RelayCommand]
		void RenameSurveyColumn()
		{
			string defaultName = "CustomColumn";
            var fdf = new FullDataFormat
            {
                Descriptor = new DataDescriptor(defaultName, eDataType.String),
                Format = new DataFormatter()
            };
			var dialog = new RenameColumnUCVM(defaultName, new DataFormatEditVM(fdf, DataTypes.AllDataTypeModels));
			dialogLauncher.ShowDialog(dialog, true);
			if (dialog.DialogResult)
			{
				var newFdf = dialog.BuildFullDataFormat();
				AddNewSurveyCustomColumn(newFdf);
			}
		}

		RelayCommand<object> _RenameDiscontinuityCustomColumnCommand;
		/// <summary>
		/// Created on the first read and reused after that, so every custom ColumnVM gets the same
		/// command object.
		/// </summary>
		public RelayCommand<object> RenameDiscontinuityCustomColumnCommand => _RenameDiscontinuityCustomColumnCommand ??= new RelayCommand<object>(RenameDiscontinuityCustomColumn);

		/// <summary>
		/// Acts only on a custom ColumnVM passed as the command parameter and ignores anything
		/// else, fixed columns included. Both name queries below are deferred LINQ, so they run
		/// only when checked after the dialog closes, and both leave out the column being renamed.
		/// </summary>
		void RenameDiscontinuityCustomColumn(Object columnToRename)
		{
			if (columnToRename is not ColumnVM column || !column.IsCustomColumn) return;

			var helperToRename = discontinuityCustomColumnHelperList.FirstOrDefault(h => h.ColVM == columnToRename);
			if (helperToRename == null) return;

			FullDataFormat oldFDF = helperToRename.FullDataFormat;
			string currentName = oldFDF.Descriptor.DataName.DataName;

			var allFormats = getAllInSet?.Invoke().SelectMany(x => x.discontinuityCustomColumnHelperList.Where(a => a != helperToRename).Select(a => a.FullDataFormat));

			var existingNamesInThisTable = discontinuityCustomColumnHelperList
				.Where(h => h != helperToRename)
				.Select(h => h.FullDataFormat.Descriptor.DataName.DataName);

			var dialog = new RenameColumnUCVM(currentName, new DataFormatEditVM(oldFDF, DataTypes.AllDataTypeModels));
			dialogLauncher.ShowDialog(dialog, true);

			if (dialog.DialogResult)
			{
				FullDataFormat newFDF = dialog.BuildFullDataFormat();
				string newName = newFDF.Descriptor.DataName.DataName;

				// Local Uniqueness Check (Is this name taken by another custom column?)
				if (existingNamesInThisTable.Any(x => string.Equals(x, newName, StringComparison.OrdinalIgnoreCase)))
				{
					// Case is ignored here: if another column is named 'Aperture', the new name
					// 'APERTURE' is refused.
					dialogLauncher.ShowErrorMessageBox("Rename Column", "A column with this name already exists in this traverse");
					return;
				}

				// 2. Global Type Safety Check (Is this name taken by a column in ANOTHER orientation data set, but with a different data type?)
				// We must exclude the exact column we are modifying so the user can leave exact matches alone.
				// The column being renamed is left out of allFormats so that keeping the name and type
				// unchanged does not clash with itself. Any other column in any data set that has
				// this name but a different type stops the rename.
				if (allFormats != null && allFormats.Any(x =>
					x.Descriptor.DataName == newFDF.Descriptor.DataName &&
					x.Descriptor.DataType != newFDF.Descriptor.DataType))
				{
					dialogLauncher.ShowErrorMessageBox("Rename Column", "An existing custom column shares the same name, but has a different data type");
					return;
				}

				// 3. Apply Changes
				DiscontinuityCustomColumnModel.SetColumn(helperToRename.indexInModel, newFDF);
				// The model gets the new format at the helper's index first, and then the helper
				// updates the column's binding name, header and unit.
				helperToRename.FullDataFormat = newFDF;
				AtFirstIWasUnEditedButIHaveSinceBecomeEditedAndWouldLikeFolksToKnowAboutThatFact?.Invoke();
			}
		}

		RelayCommand<object> _DeleteDiscontinuityCustomColumnCommand;
		/// <summary>
		/// Created once on first read, like the rename command.
		/// </summary>
		public RelayCommand<object> DeleteDiscontinuityCustomColumnCommand => _DeleteDiscontinuityCustomColumnCommand ??= new RelayCommand<object>(DeleteDiscontinuityCustomColumn);

		/// <summary>
		/// Removes this column's values from every row's extra data, then removes the column
		/// itself. Removing it from DiscontinutiyColumns raises CollectionChanged, which counts as
		/// an edit.
		/// </summary>
		void DeleteDiscontinuityCustomColumn(Object columnToDelete)
		{
			if (columnToDelete is not ColumnVM column || !column.IsCustomColumn) return;

			var helperToDelete = discontinuityCustomColumnHelperList.FirstOrDefault(h => h.ColVM == columnToDelete);
			if (helperToDelete == null) return;

			// Remove data from rows in the Model layer
			DiscontinuityCustomColumnModel.RemoveColumn(helperToDelete.indexInModel, DiscontinutiyDatas.Select(x => x.extraData));

			// Remove from UI collections
			DiscontinutiyColumns.Remove(column);
			discontinuityCustomColumnHelperList.Remove(helperToDelete);

			// Shift down all subsequent indexes in the model mapping so they remain aligned
			foreach (var h in discontinuityCustomColumnHelperList)
			{
				// Example: with helpers at indexes 0, 1 and 2, deleting index 1 turns the one at 2
				// into 1, which matches the model after RemoveColumn.
				if (h.indexInModel > helperToDelete.indexInModel)
				{
					h.indexInModel--;
				}
			}
		}

		RelayCommand<object> _DeleteSurveyCustomColumnCommand;
		public RelayCommand<object> DeleteSurveyCustomColumnCommand => _DeleteSurveyCustomColumnCommand ??= new RelayCommand<object>(DeleteSurveyCustomColumn);

		/// <summary>
		/// Same steps as the discontinuity delete; the survey rows' extra data is reached through
		/// each row's wrapped sData.
		/// </summary>
		void DeleteSurveyCustomColumn(Object columnToDelete)
		{
			if (columnToDelete is not ColumnVM column || !column.IsCustomColumn) return;

			var helperToDelete = surveryCustomColumnHelperList.FirstOrDefault(h => h.ColVM == columnToDelete);
			if (helperToDelete == null) return;

			SurveyDataCustomColumnModel.RemoveColumn(helperToDelete.indexInModel, SurveyDatas.Select(x => x.sData.ExtraData));

			SurveyColumns.Remove(column);
			surveryCustomColumnHelperList.Remove(helperToDelete);

			foreach (var h in surveryCustomColumnHelperList)
			{
				if (h.indexInModel > helperToDelete.indexInModel)
				{
					h.indexInModel--;
				}
			}
		}
	}
}

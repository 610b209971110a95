/*
 * Gathers the settings for a rotation: the axis trend and plunge, a clockwise rotation angle, and
 * whether all pole data or only chosen sets are rotated. It also records whether user planes are
 * rotated and offers checklists of the available sets and user planes. The two pole-data options
 * act like a pair of radio buttons, so choosing one clears the other. Every checklist item starts
 * unticked whatever the model holds, and the select and unselect commands tick or clear all items
 * at once. CheckListItem pairs a display name with the wrapped reference and raises
 * PropertyChanged when its check state changes.
 */
using AppAPI;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using LORRAVIA.CommonCode;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace DipsProject.ViewModels
{
	public partial class RotateDataDialogVM : DialogViewModelBase, IResizableDialogViewModel
	{
		public bool isResizable { get => true; }
		public double DialogWidth { get => 400; }
		public double DialogHeight { get => 750; }

		public RotateDataDialogVM(RotateDataSettings model, IList<ProtoReference<SetEntityInfo>> setList, IList<ProtoReference<PlaneEntityInfo>> userPlaneList)
		{
			RotationAxisTrendAngleVM = new AngleVM(model.RotationAxis.Trend, Validators.CompassTrendAngleValidator.Instance);
			RotationAxisPlungeAngleVM = new AngleVM(model.RotationAxis.Plunge, Validators.UpperAndLowerHemispherePlungeAngleValidator.Instance);

			CWRotationAngleVM = new AngleVM(model.CWRotationAngle, Validators.CompassTrendAngleValidator.Instance);

			// Trace with RotateSets true: All becomes false, then Set becomes true. With
			// RotateSets false, neither setter sees a change. In both cases exactly one pole-data
			// option starts selected.
			IsRotateAllPoleDataSelected = !model.RotateSets;
			IsRotateSetPoleDataSelected = model.RotateSets;
			IsRotateUserPlanesSelected = model.RotateUserPlanes;

			// Set names come from each set's ID, and plane names come from each user plane's
			// Plane.ID.
			SetChecklist = new(setList.Select(x => new CheckListItem<ProtoReference<SetEntityInfo>>(isChecked: false, name: x.Value().ID, item: x)));
			UserPlaneChecklist = new(userPlaneList.Select(x => new CheckListItem<ProtoReference<PlaneEntityInfo>>(isChecked: false, name: x.Value().Plane.ID, item: x)));

			SelectAllSetsCommand = new RelayCommand(SelectAllSets);
			UnselectAllSetsCommand = new RelayCommand(UnselectAllSets);
			SelectAllUserPlanesCommand = new RelayCommand(SelectAllUserPlanes);
			UnselectAllUserPlanesCommand = new RelayCommand(UnselectAllUserPlanes);

			showHelpButton = true;
		}

		public override string DefaultTitle => "Rotate Data";

		public ObservableCollection<CheckListItem<ProtoReference<SetEntityInfo>>> SetChecklist { get; }
		public ObservableCollection<CheckListItem<ProtoReference<PlaneEntityInfo>>> UserPlaneChecklist { get; }

		public AngleVM RotationAxisTrendAngleVM { get; }
		public AngleVM RotationAxisPlungeAngleVM { get; }

		public AngleVM CWRotationAngleVM { get; }

		private bool _isRotateAllPoleDataSelected = true;
		public bool IsRotateAllPoleDataSelected
		{
			get => _isRotateAllPoleDataSelected;

			set
			{
				if (_isRotateAllPoleDataSelected != value)
				{
					_isRotateAllPoleDataSelected = value;
					// Only a true value clears the partner option, and the partner's setter then
					// receives false, so the chain stops after one step. Setting this property to
					// false directly leaves both options false.
					if (value) IsRotateSetPoleDataSelected = false;
					OnPropertyChanged(nameof(IsRotateAllPoleDataSelected));
				}
			}
		}

		private bool _isRotateSetPoleDataSelected;
		public bool IsRotateSetPoleDataSelected
		{
			get => _isRotateSetPoleDataSelected;

			set
			{
				if (_isRotateSetPoleDataSelected != value)
				{
					_isRotateSetPoleDataSelected = value;
					if (value) IsRotateAllPoleDataSelected = false;
					OnPropertyChanged(nameof(IsRotateSetPoleDataSelected));
				}
			}
		}

		/// <summary>
		/// The toolkit's source generator builds a public IsRotateUserPlanesSelected property with
		/// change notification from this field. The constructor sets the field through that
		/// generated property.
		/// </summary>
		[ObservableProperty]
		bool isRotateUserPlanesSelected;

		/// <summary>
		/// No change notification is raised for these two flags. The checklists are filled once in
		/// the constructor and are never added to or removed from in this class.
		/// </summary>
		public bool IsSetsEnabled => SetChecklist.Any();
		public bool IsPlanesEnabled => UserPlaneChecklist.Any();



		public ICommand SelectAllSetsCommand { get; }
		public ICommand UnselectAllSetsCommand { get; }

		private void SelectAllSets()
		{
			foreach (var item in this.SetChecklist)
			{
				item.IsChecked = true;
			}

			// Each item already raises its own IsChecked notification. This extra notification
			// reports the bulk change to anything bound to the collection as a whole.
			OnPropertyChanged(nameof(SetChecklist));
		}

		private void UnselectAllSets()
		{
			foreach (var item in this.SetChecklist)
			{
				item.IsChecked = false;
			}

			OnPropertyChanged(nameof(SetChecklist));
		}


		public ICommand SelectAllUserPlanesCommand { get; }
		public ICommand UnselectAllUserPlanesCommand { get; }

		private void SelectAllUserPlanes()
		{
			foreach (var item in this.UserPlaneChecklist)
			{
				item.IsChecked = true;
			}

			OnPropertyChanged(nameof(UserPlaneChecklist));
		}

		private void UnselectAllUserPlanes()
		{
			foreach (var item in this.UserPlaneChecklist)
			{
				item.IsChecked = false;
			}

			OnPropertyChanged(nameof(UserPlaneChecklist));
		}

	}

	/// <summary>
	/// Name and Item are fixed at construction, and only IsChecked can change later.
	/// </summary>
	public class CheckListItem<T> : INotifyPropertyChanged
	{
		private bool _isChecked;
		public readonly T Item;

		public CheckListItem(bool isChecked, string name, T item)
		{
			this._isChecked = isChecked;
			this.Name = name;
			this.Item = item;
		}

		public bool IsChecked
		{
			get => _isChecked; set
			{
				// Assigning the current value again is ignored, so re-checking an item that is
				// already checked raises no event.
				if (_isChecked != value)
				{
					_isChecked = value;
					OnPropertyChanged(nameof(IsChecked));
				}
			}
		}
		public string Name { get; }

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}

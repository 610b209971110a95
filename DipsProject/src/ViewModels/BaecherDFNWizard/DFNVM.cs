/*
 * Holds the state of one DFN in the Baecher wizard: a region box and the list of set view models.
 * The region can be entered three ways: two corners, a center with dimensions, or expansion
 * factors applied to the parent's cached project extent. Any change to a region coordinate, an
 * expansion factor or the defined-by option builds an AABB with CreateAABBFromRegionData, raises
 * RegionChanged and asks every set to refresh its scanlines. UpdateRegionBoxByAABB works the other
 * way, writing a picked box into all three forms. Each user edit goes through the shared undo/redo
 * manager as a pair of do and undo actions.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DipsAPI.DipsModel;
using LDViewport;
using LORRAVIA.CommonCode;
using System.Collections.Generic;
using EngineeringUnits.Units;
using CommunityToolkit.Mvvm.Messaging;
using System.Windows;
using static LORRAVIA.CommonCode.DynamicValue<double>;
using DipsProject.ViewModels;
using System.Data;
using System.Drawing;
using System.Windows.Interop;
using System.Windows.Media;
using Color = System.Drawing.Color;
using EngineeringUnits;
using FluentValidation;
using static DipsProject.ViewModels.BaecherDFNWizard.DFNBaecherWizardVM;

namespace DipsProject.ViewModels.BaecherDFNWizard
{
    /// <summary>
    /// DFN here refers to an instance of <see cref="DFNRealizationTemplate"/>, so it contains a region and multiple sets (<see cref="DFNSetRealizationTemplate"/>)
    /// </summary>
    public class DFNVM : ObservableObject
    {
        //Note: This part deals with the definition of the wizard's Region box and the project's Project Extent, which defines the wizard's default region.
        public ObservableCollection<string> RegionBoxDefinedByOptions { get; } = new ObservableCollection<string>();

        // Indices
        public const int RegionTwoCornersIndex = 0;
        /// <summary>
        /// These index constants must match the order in which the constructor adds the entries to
        /// RegionBoxDefinedByOptions.
        /// </summary>
        public const int RegionDimensionIndex = 1;
        public const int RegionExpansionFactorIndex = 2;
        /// <summary>
        /// Backing field read by the Show* properties and by CreateAABBFromRegionData. Writing it
        /// directly adds no undo entry and raises no notification.
        /// </summary>
        public int SelectedRegionBoxDefinedByIndexInternal = 0;
        /// <summary>
        /// The setter records an undo/redo command instead of storing the value. The property name
        /// raised by SetProperty is also what the constructor's own PropertyChanged handler watches
        /// to recompute the region.
        /// </summary>
        public int SelectedRegionBoxDefinedByIndexUndoRedo
        {
            get => SelectedRegionBoxDefinedByIndexInternal;
            set
            {
                // The previous value is captured when the setter runs, so undo restores the state
                // from just before this edit.
                int prev = SelectedRegionBoxDefinedByIndexInternal;
                _undoRedo.Command(
                    "Select defined by option",
                    () =>
                    {
                        SetProperty(ref SelectedRegionBoxDefinedByIndexInternal, value, nameof(SelectedRegionBoxDefinedByIndexUndoRedo));
                        // The visibility properties are computed from the index, so they raise no
                        // notification of their own and must be raised by hand after each change.
                        OnPropertyChanged(nameof(Show2Corners));
                        OnPropertyChanged(nameof(ShowDimensions));
                        OnPropertyChanged(nameof(ShowExpansionFactor));
                    },
                    () =>
                    {
                        SetProperty(ref SelectedRegionBoxDefinedByIndexInternal, prev, nameof(SelectedRegionBoxDefinedByIndexUndoRedo));
                        OnPropertyChanged(nameof(Show2Corners));
                        OnPropertyChanged(nameof(ShowDimensions));
                        OnPropertyChanged(nameof(ShowExpansionFactor));
                    }
                    );
            }
        }

        /// <summary>
        /// For indices 0 to 2 exactly one of these is Visible. For any other index all three are
        /// Collapsed.
        /// </summary>
        public Visibility Show2Corners => (SelectedRegionBoxDefinedByIndexInternal == RegionTwoCornersIndex) ? Visibility.Visible : Visibility.Collapsed;
        public Visibility ShowDimensions => (SelectedRegionBoxDefinedByIndexInternal == RegionDimensionIndex) ? Visibility.Visible : Visibility.Collapsed;
        public Visibility ShowExpansionFactor => (SelectedRegionBoxDefinedByIndexInternal == RegionExpansionFactorIndex) ? Visibility.Visible : Visibility.Collapsed;

        // Region fields
        public string Units => _project.UnitsVM.LengthUnitDefinition.Unit;
        /// <summary>
        /// Used only in two-corners mode: the first corner becomes the box Min and the second the
        /// Max, copied as given.
        /// </summary>
        public DFNVector3LengthVM RegionFirstCorner { get; }
        public DFNVector3LengthVM RegionSecondCorner { get; }
        /// <summary>
        /// Center and dimensions are used only in dimension mode.
        /// </summary>
        public DFNVector3LengthVM RegionBoxCenter { get; }
        public DFNVector3LengthVM RegionDimensions { get; }
        /// <summary>
        /// Unitless per-axis factors that scale the project extent in expansion-factor mode.
        /// </summary>
        public DFNVector3VM RegionExpansionFactor { get; }

        //Note: This part deals with the actual DFNs created in the wizard, editing sets that exist or removing them, among other things.
        private readonly Project _project;
        /// <summary>
        /// Both lists are the parent's own collection instances, assigned in the constructor, so
        /// they follow the parent's changes.
        /// </summary>
        public readonly ObservableCollection<string> AvailableFractureFilters;
        public readonly ObservableCollection<string> AvailableFractureSets;
        private DFNBaecherWizardVM.MyUndoRedoManager _undoRedo;
        private DFNBaecherWizardVM _parentVM;

        /// <summary>
        /// Returned by SelectedDfnSetVmUndoRedo when nothing is selected, and used as the first
        /// selection. It is never added to DFNSetVMs.
        /// </summary>
        private readonly DFNSetVm _defaultDfnSetVm;

        /// <summary>
        /// Collects the trimmed names of every tracked template, with null read as empty and case
        /// ignored, then returns the first free "DFN n" counting from 1. For example, existing
        /// names "dfn 1" and " DFN 2 " give "DFN 3".
        /// </summary>
        public static string GetNextDefaultDfnTemplateName(Project project)
        {
            var existingNames = project.DFNSetRealizationTemplates.GetAllTrackedStates
                .Select(t => (t.Value.Name ?? "").Trim())
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            int i = 1;
            while (existingNames.Contains($"DFN {i}"))
                i++;

            return $"DFN {i}";
        }

        //Undo
        public DFNSetVm SelectedDfnSetVmInternal;

        public DFNSetVm SelectedDfnSetVmUndoRedo
        {
            // The fallback keeps bindings from ever seeing null.
            get => SelectedDfnSetVmInternal ?? _defaultDfnSetVm;
            set
            {
                // Captured before the command so undo can restore the earlier selection, which may
                // be null.
                DFNSetVm prev = SelectedDfnSetVmInternal;
                _undoRedo.Command("Change selected set",
                    () =>
                    {
                        SetProperty(ref SelectedDfnSetVmInternal, value, nameof(SelectedDfnSetVmUndoRedo));
                        // Every set is notified, not just the new and old selection, in both the
                        // do and the undo action.
                        foreach (var dfn in DFNSetVMs)
                        {
                            dfn.NotifyViewModeSelectedChanged();
                        }
                    },
                    () =>
                    {
                        SetProperty(ref SelectedDfnSetVmInternal, prev, nameof(SelectedDfnSetVmUndoRedo));
                        foreach (var dfn in DFNSetVMs)
                        {
                            dfn.NotifyViewModeSelectedChanged();
                        }
                    }
                    );
            }
        }

        /// <summary>
        /// Order matters here: _undoRedo is assigned before the default set is created because that
        /// set receives it. The region hooks are attached only after all vectors exist, so the
        /// starting zero values trigger no region refresh.
        /// </summary>
        public DFNVM(
            Project project,
            DFNBaecherWizardVM parentVM,
            DFNBaecherWizardVM.MyUndoRedoManager undoRedo
            )
        {
            _project = project;
            _parentVM = parentVM;
            _undoRedo = undoRedo;

            //register for updates
            WeakReferenceMessenger.Default.Register<UnitsChangedMessage>(this, (_, _) => { OnPropertyChanged(nameof(Units)); });

            // Reacts only to changes of Value; other property changes on the length view model are
            // ignored.
            void HookLength(LengthValueVM lvm)
            {
                lvm.PropertyChanged += (_, args) =>
                {
                    if (args.PropertyName == nameof(LengthValueVM.Value))
                    {
                        _notifyRegionChangedAndRefreshSets();
                    }
                };
            }

            void HookVector(DFNVector3LengthVM v)
            {
                HookLength(v.X);
                HookLength(v.Y);
                HookLength(v.Z);
            }

            // Requires _parentVM to be assigned, which happens above.
            AvailableFractureFilters = _parentVM.ProjectFilterNames;
            AvailableFractureSets = _parentVM.ProjectSetNames;


            // Each entry's position is the index tested by the Region*Index constants.
            RegionBoxDefinedByOptions.Add("2 corners");
            RegionBoxDefinedByOptions.Add("Dimensions");
            RegionBoxDefinedByOptions.Add("Expansion factor");

            // All four length vectors take the project's length unit at construction time and
            // start at zero.
            LengthUnit regionDimensionLengthUnit = project.UnitsVM.length;
            RegionFirstCorner = new DFNVector3LengthVM(regionDimensionLengthUnit, 0.0, 0.0, 0.0);
            RegionSecondCorner = new DFNVector3LengthVM(regionDimensionLengthUnit, 0.0, 0.0, 0.0);
            RegionBoxCenter = new DFNVector3LengthVM(regionDimensionLengthUnit, 0.0, 0.0, 0.0);
            RegionDimensions = new DFNVector3LengthVM(regionDimensionLengthUnit, 0.0, 0.0, 0.0);
            // The expansion factor starts at 0. CreateAABBFromRegionData treats that as invalid
            // and returns the project extent until the user sets factors above zero.
            RegionExpansionFactor = new DFNVector3VM(0.0, 0.0, 0.0);

            _defaultDfnSetVm = new DFNSetVm(project, this, _undoRedo);
            SelectedDfnSetVmInternal = _defaultDfnSetVm;

            AddDFNSetCommand = new RelayCommand(AddDFNSetUndoRedo);
            RemoveDFNCommand = new RelayCommand(RemoveDFNUndoRedo);

            // Set directly, so the starting name makes no undo entry.
            NameInternal = "DFN 1";

            // Each component assignment, such as the twelve made by UpdateRegionBoxByAABB, can
            // trigger its own region refresh.
            HookVector(RegionFirstCorner);
            HookVector(RegionSecondCorner);
            HookVector(RegionBoxCenter);
            HookVector(RegionDimensions);

            // If expansion factor changes, region also changes
            RegionExpansionFactor.PropertyChanged += (_, args) =>
            {
                // Only X, Y and Z changes count; any other property name is ignored.
                if (args.PropertyName is nameof(DFNVector3VM.X) or nameof(DFNVector3VM.Y) or nameof(DFNVector3VM.Z))
                {
                    _notifyRegionChangedAndRefreshSets();
                }
            };
            //If "defined by" option changes, region also changes
            PropertyChanged += (object? sender, System.ComponentModel.PropertyChangedEventArgs args) =>
            {
                // Fires for both the do and the undo actions of the defined-by setter, since both
                // raise this property name.
                if (args.PropertyName == nameof(SelectedRegionBoxDefinedByIndexUndoRedo))
                {
                    _notifyRegionChangedAndRefreshSets();
                }
            };

        }

        /// <summary>
        /// DFNSetVMs returns this same instance, so changes made through either name are seen by
        /// both.
        /// </summary>
        public readonly ObservableCollection<DFNSetVm> DfnSetVMsInternal = new();

        public ObservableCollection<DFNSetVm> DFNSetVMs => DfnSetVMsInternal;

        /// <summary>
        /// Starts dirty. Every add or remove, including their undo actions, sets it back to true.
        /// </summary>
        private bool isCachedDFNSetsDirty = true;

        public bool IsCachedDFNSetsDirty
        {
            get => isCachedDFNSetsDirty;
            set => SetProperty(ref isCachedDFNSetsDirty, value);
        }

        /// <summary>
        /// This is the "foundation" DFN Realization from which all other DFNs used for per-node assesments get cloned from
        /// </summary>
        public DFNRealizationTemplate CachedDfn = new();

        public CommunityToolkit.Mvvm.Input.RelayCommand AddDFNSetCommand { get; }

        public CommunityToolkit.Mvvm.Input.RelayCommand RemoveDFNCommand { get; }

        /// <summary>
        /// The name starts at "DFN Set {count+1}" and counts up past any name already taken. The
        /// colour comes from the set count modulo the cycle length. For example, with three sets
        /// named "DFN Set 1", "DFN Set 4" and "DFN Set 3", it tries 4, finds it taken and returns
        /// "DFN Set 5", with colour index 3, Aqua.
        /// </summary>
        public DFNSetVm CreateDefaultDFNSetVM()
        {
            return new DFNSetVm(_project, this, _undoRedo)
            {
                NameInternal = _getUniqueName(
                    DfnSetVMsInternal.Select(x => x.NameInternal).ToArray(),
                    "DFN Set",
                    DfnSetVMsInternal.Count + 1
                ),
                ColorInternal = DefaultColorCycle[DFNSetVMs.Count % DefaultColorCycle.Length]
            };
        }

        /// <summary>
        /// The set is created once, outside the lambdas, so redo re-adds the same instance that
        /// undo removed. The add and the selection change are wrapped in one group.
        /// </summary>
        public void AddDFNSetUndoRedo()
        {
            DFNSetVm toAdd = CreateDefaultDFNSetVM();
            _undoRedo.BeginGroup("Add set");
            _undoRedo.Command("Add set",
                () => { DFNSetVMs.Add(toAdd); IsCachedDFNSetsDirty = true; },
                () => { DFNSetVMs.Remove(toAdd); IsCachedDFNSetsDirty = true; }
                );
            SelectedDfnSetVmUndoRedo = toAdd;
            _undoRedo.EndGroup();
        }

        /// <summary>
        /// Removes the current selection and selects the first remaining set. Undo reinserts the
        /// set at its old index.
        /// </summary>
        public void RemoveDFNUndoRedo()
        {
            // With exactly one set, an error box is shown through the messenger and nothing
            // changes.
            if (DFNSetVMs.Count == 1)
            {
                WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response.ShowErrorMessageBox("Error", "Cannot remove the last set.");
                return;
            }
            // Uses the raw selection, not the getter's fallback. If the default set is selected,
            // it is not in the list, IndexOf gives -1 and nothing happens.
            DFNSetVm toRemove = SelectedDfnSetVmInternal;
            int curIndex = DFNSetVMs.IndexOf(toRemove);
            if (curIndex < 0)
                return;
            _undoRedo.BeginGroup("Remove set");
            _undoRedo.Command("Remove set",
                () => { DFNSetVMs.Remove(toRemove); IsCachedDFNSetsDirty = true; },
                () => { DFNSetVMs.Insert(curIndex, toRemove); IsCachedDFNSetsDirty = true; }
                );
            // At least two sets existed and the removed one was among them, so First() always
            // finds an element.
            SelectedDfnSetVmUndoRedo = DFNSetVMs.First();
            _undoRedo.EndGroup();
        }

        /// <summary>
        /// Direct writes here bypass undo and raise no notification.
        /// </summary>
        public string NameInternal = "";

        public string NameUndoRedo
        {
            get => NameInternal;
            set
            {
                string prev = NameInternal;
                _undoRedo.Command("Change DFN name",
                    () =>
                    {
                        SetProperty(ref NameInternal, value, nameof(NameUndoRedo));
                    },
                    () =>
                    {
                        SetProperty(ref NameInternal, prev, nameof(NameUndoRedo));
                    }
                    );
            }
        }

        /// <summary>
        /// A plain field with no undo and no change notification, starting at the template's
        /// default seed.
        /// </summary>
        public int SeedInternal = DFNRealizationTemplate.DefaultRandomSeed;

        /// <summary>
        /// Linear search that tries prefix plus number, counting up from iteration until no exact,
        /// case-sensitive match remains.
        /// </summary>
        private string _getUniqueName(string[] names, string namePrefix, int iteration)
        {
            string res = $"{namePrefix} {iteration}";
            while (names.Contains(res))
            {
                iteration++;
                res = $"{namePrefix} {iteration}";
            }
            return res;
        }

        public void NotifyWizardEditorViewModeChanged()
        {
            _parentVM.NotifyEditorViewModePropertiesChanged();
        }

        /// <summary>
        /// Push the name from the ui or dialog window immediately. This doesn't require undo/redo or the Apply button to be pressed, because
        /// <see cref="CachedDfn"/> and its selected set template objects (<see cref="DFNSetVm.CachedDfnSet"/>) are already cloned and can safely be modified
        /// without affecting the actual <see cref="DFNRealizationTemplate.Sets"/> objects in the app
        /// </summary>
        internal void PushNamesToCachedDfn()
        {
            // A null name is written as an empty string.
            CachedDfn.Name = NameInternal ?? "";

            var setVMs = this.DfnSetVMsInternal;
            var dfnSets = this.CachedDfn.Sets;

            // Sets are paired by position up to the shorter list. Any extra entries on either side
            // keep their names, so this relies on both lists being in the same order.
            int n = Math.Min(setVMs.Count, dfnSets.Count);

            for (int i = 0; i < n; i++)
            {
                var cached = dfnSets[i];
                var vm = setVMs[i];

                cached.Name = vm.NameInternal ?? "";
            }
        }

        //Note: This part deals with the connection of the DFN Baecher wizard UI, mainly the fields that define the region with the actual 3D Viewer and the project's extent.
        public event Action<DFNVM, AABB>? RegionChanged;

        /// <summary>
        /// Perform key functions required when the <see cref="DFNVM"/>'s region is changed
        /// </summary>
        private void _notifyRegionChangedAndRefreshSets()
        {
            // The box is built once and handed to every RegionChanged subscriber before the sets
            // refresh.
            AABB regionAABB = CreateAABBFromRegionData();
            RegionChanged?.Invoke(this, regionAABB);
            foreach (var setVm in DfnSetVMsInternal)
            {
                setVm.RefreshScanlinesFromCurrentDataSource();
            }
        }

        /// <summary>
        /// Creates a DFN region AABB based on user defined region child fields.
        /// </summary>
        /// <returns></returns>
        public AABB CreateAABBFromRegionData()
        {
            // Returns a default AABB if any region vector is missing.
            if (RegionFirstCorner == null || RegionSecondCorner == null || RegionBoxCenter == null || RegionDimensions == null || RegionExpansionFactor == null)
            {
                return default;
            }

            int option = SelectedRegionBoxDefinedByIndexInternal;
            switch (option)
            {
                // Values are converted to meters and narrowed to float.
                case RegionTwoCornersIndex:
                    //Maxs and mins are dependent on corners.
                    var boundingBox = new AABB();
                    boundingBox.Min.X = (float)RegionFirstCorner.XMeters;
                    boundingBox.Min.Y = (float)RegionFirstCorner.YMeters;
                    boundingBox.Min.Z = (float)RegionFirstCorner.ZMeters;
                    boundingBox.Max.X = (float)RegionSecondCorner.XMeters;
                    boundingBox.Max.Y = (float)RegionSecondCorner.YMeters;
                    boundingBox.Max.Z = (float)RegionSecondCorner.ZMeters;


                    return boundingBox;

                // Half the dimension is placed on each side of the center. For example, center
                // (10, 0, 0) m with dimensions (4, 2, 6) gives Min (8, -1, -3) and Max (12, 1, 3).
                case RegionDimensionIndex:
                    //Maxs and mins are dependent on center and dimensions.
                    var dimensionsBoundingBox = new AABB();
                    double centerX = RegionBoxCenter.XMeters;
                    double centerY = RegionBoxCenter.YMeters;
                    double centerZ = RegionBoxCenter.ZMeters;

                    double dimX = RegionDimensions.XMeters;
                    double dimY = RegionDimensions.YMeters;
                    double dimZ = RegionDimensions.ZMeters;

                    double minX = centerX - (dimX / 2.0);
                    double minY = centerY - (dimY / 2.0);
                    double minZ = centerZ - (dimZ / 2.0);
                    double maxX = centerX + (dimX / 2.0);
                    double maxY = centerY + (dimY / 2.0);
                    double maxZ = centerZ + (dimZ / 2.0);

                    dimensionsBoundingBox.Min.X = (float)minX;
                    dimensionsBoundingBox.Min.Y = (float)minY;
                    dimensionsBoundingBox.Min.Z = (float)minZ;
                    dimensionsBoundingBox.Max.X = (float)maxX;
                    dimensionsBoundingBox.Max.Y = (float)maxY;
                    dimensionsBoundingBox.Max.Z = (float)maxZ;

                    return dimensionsBoundingBox;

                case RegionExpansionFactorIndex:
                    // Relies on the parent's cached extent being current.
                    var projectExtentBoundingBox = _parentVM.CachedProjectExtentAabb;

                    float startExtentX = projectExtentBoundingBox.Max.X - projectExtentBoundingBox.Min.X;
                    float startExtentY = projectExtentBoundingBox.Max.Y - projectExtentBoundingBox.Min.Y;
                    float startExtentZ = projectExtentBoundingBox.Max.Z - projectExtentBoundingBox.Min.Z;

                    double expFactorX = RegionExpansionFactor.X;
                    double expFactorY = RegionExpansionFactor.Y;
                    double expFactorZ = RegionExpansionFactor.Z;

                    // A factor at or below 1e-12 on any axis, including the starting 0, returns
                    // the project extent unchanged.
                    if (expFactorX <= 1e-12 || expFactorY <= 1e-12 || expFactorZ <= 1e-12)
                    {
                        // Intent: in case of invalid exp factors, revert to project extent.
                        return projectExtentBoundingBox;
                    }

                    // The box is scaled about the extent's center. For example, an extent from 0
                    // to 10 on X with factor 1.5 gives center 5 and width 15, so the box runs from
                    // -2.5 to 12.5.
                    float centerX_exp = (projectExtentBoundingBox.Min.X + projectExtentBoundingBox.Max.X) * 0.5f;
                    float centerY_exp = (projectExtentBoundingBox.Min.Y + projectExtentBoundingBox.Max.Y) * 0.5f;
                    float centerZ_exp = (projectExtentBoundingBox.Min.Z + projectExtentBoundingBox.Max.Z) * 0.5f;

                    float dimX_exp = (float)(startExtentX * expFactorX);
                    float dimY_exp = (float)(startExtentY * expFactorY);
                    float dimZ_exp = (float)(startExtentZ * expFactorZ);

                    return new AABB(
new Vector3(centerX_exp - dimX_exp * 0.5f, centerY_exp - dimY_exp * 0.5f, centerZ_exp - dimZ_exp * 0.5f),
new Vector3(centerX_exp + dimX_exp * 0.5f, centerY_exp + dimY_exp * 0.5f, centerZ_exp + dimZ_exp * 0.5f));

                // An index outside 0 to 2 gives a default AABB.
                default:
                    return default;
            }
        }

        /// <summary>
        /// Handles when a new wizard region from the 3d viewer is picked
        /// </summary>
        /// <param name="aabb"> The new wizard region </param>
        public void UpdateRegionBoxByAABB(AABB aabb)
        {
            //Update the 2 corners
            RegionFirstCorner.XMeters = aabb.Min.X;
            // Min goes to the first corner and Max to the second, matching how two-corners mode
            // reads them back.
            RegionFirstCorner.YMeters = aabb.Min.Y;
            RegionFirstCorner.ZMeters = aabb.Min.Z;

            RegionSecondCorner.XMeters = aabb.Max.X;
            RegionSecondCorner.YMeters = aabb.Max.Y;
            RegionSecondCorner.ZMeters = aabb.Max.Z;

            //Update the center
            RegionBoxCenter.XMeters = (aabb.Max.X + aabb.Min.X) * 0.5;
            // The center is the midpoint: Min 2 and Max 8 give 5.
            RegionBoxCenter.YMeters = (aabb.Max.Y + aabb.Min.Y) * 0.5;
            RegionBoxCenter.ZMeters = (aabb.Max.Z + aabb.Min.Z) * 0.5;

            //Update the dimensions
            RegionDimensions.XMeters = aabb.Max.X - aabb.Min.X;
            // Each dimension is Max minus Min: 8 minus 2 gives 6.
            RegionDimensions.YMeters = aabb.Max.Y - aabb.Min.Y;
            RegionDimensions.ZMeters = aabb.Max.Z - aabb.Min.Z;

            //Update the expansion factor
            var projExtentAabb = _parentVM.CachedProjectExtentAabb;

            // Extent sizes are taken from the parent's cached project extent.
            float projExtentAABBdimX = projExtentAabb.Max.X - projExtentAabb.Min.X;
            float projExtentAABBdimY = projExtentAabb.Max.Y - projExtentAabb.Min.Y;
            float projExtentAABBdimZ = projExtentAabb.Max.Z - projExtentAabb.Min.Z;


            float RegionAABBdimX = aabb.Max.X - aabb.Min.X;
            float RegionAABBdimY = aabb.Max.Y - aabb.Min.Y;
            float RegionAABBdimZ = aabb.Max.Z - aabb.Min.Z;

            // Each factor is the region size divided by the extent size, or 1 when the extent is
            // flat on that axis. A 15-wide region over a 10-wide extent gives 1.5. Fed back into
            // CreateAABBFromRegionData, this reproduces the width but centers the box on the
            // extent's center rather than the picked box's center.
            RegionExpansionFactor.X = (projExtentAABBdimX > 1e-12) ? (RegionAABBdimX / projExtentAABBdimX) : 1f;
            RegionExpansionFactor.Y = (projExtentAABBdimY > 1e-12) ? (RegionAABBdimY / projExtentAABBdimY) : 1f;
            RegionExpansionFactor.Z = (projExtentAABBdimZ > 1e-12) ? (RegionAABBdimZ / projExtentAABBdimZ) : 1f;

        }

        public Action<DFNVM>? CachedDFNModelsChanged;

        /// <summary>
        /// Ten colours indexed by set count modulo the array length, so an eleventh set starts
        /// again at Orange.
        /// </summary>
        private Color[] DefaultColorCycle = { Color.Orange, Color.Green, Color.Purple, Color.Aqua, Color.Coral, Color.CornflowerBlue, Color.DarkRed, Color.Chartreuse, Color.DeepPink, Color.Silver };
    }

}

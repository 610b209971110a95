/*
 * Wraps one stored plane intersection calculator tool for the view. Reads go straight to the
 * tracked set item. Every write, whether visibility, color or an edit result, deep-clones the
 * record and commits the clone through SetState(...).Do(). When the tracked value changes, every
 * derived property is re-announced. Editing hands a temporary copy to the tool manager and a
 * dialog, whose Closing handler commits or discards the result and then ends the command. Dispose
 * detaches from the item's ValueChanged event and releases the command builder.
 */
using AppAPI;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CSharpFunctionalExtensions;
using DipsAPI;
using DipsData;
using DipsProject.Commands;
using DipsProject.ViewModels.EntityViewModels;
using ProtoBuf;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;
using System;
using System.Collections.Generic;
using System.Drawing;
using Plane = DipsData.FeatureAnalysis.Plane;
using TrendPlunge = DipsData.BearingData.TrendPlunge;

namespace DipsProject.ViewModels {

    /// <summary>
    /// Entity ViewModel for plane intersection calculator tool
    /// </summary>
    public partial class PlaneIntersectionCalculatorToolEntity : ObservableValidator, IEntityInstance<PlaneIntersectionCalculatorToolEntityInfo>, IGroupableVisibilityObject, IDisposable, IContextMenuProvider {
        /// <summary>
        /// Builds the three commands below and is disposed together with this entity.
        /// </summary>
        private readonly CommandBuilder _commandBuilder;

        /// <summary>
        /// The PlaneIntersectionCalculatorToolEntity to wrap
        /// </summary>
        /// <param name="objectReference">REF to PlaneIntersectionCalculatorToolEntityInfo</param>
        /// <param name="operationManager"></param>
        /// <param name="undoRedoManager"></param>
        /// <param name="toolManager">Tool manager</param>
        /// <param name="reportingOrientationConvention"></param>
        public PlaneIntersectionCalculatorToolEntity(
            ITrackableSetItem<PlaneIntersectionCalculatorToolEntityInfo> objectReference,
            IOperationManager operationManager,
            IUndoRedoManager undoRedoManager,
            ToolManager toolManager,
            DynamicValue<eOrientationConvention> reportingOrientationConvention) {

            _commandBuilder = new CommandBuilder(operationManager, undoRedoManager);

            TrackableSetItem = objectReference;
            // The set item holds a reference to this object through this handler until Dispose
            // removes it.
            TrackableSetItem.ValueChanged += this.OnToolEntityInfoChanged;

            // Fetched once, by a request message answered by whichever recipient is registered
            // with the default messenger.
            var dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;

            // The action receives a completion callback, which is invoked from the dialog's
            // Closing handler below rather than when this lambda returns.
            EditToolCommand = _commandBuilder.CreateCommand("Edit plane intersection calculator tool", (complete) => {
                // While this is set, IsVisible reports false so only the temporary copy is drawn,
                // and the context menu is empty.
                IsEditing = true;
                // The dialog edits this temporary entity, never the stored record directly.
                var tempToolEntity = toolManager.AddTempPlaneIntersectionCalculatorTool(Tool);
                tempToolEntity.EntityMode = eEntityMode.Edit;

                var dialogVM = new PlaneLineIntersectionCalculatorDialogVM(tempToolEntity, reportingOrientationConvention);

                dialogVM.Closing += (o, e) => {

                    tempToolEntity.EntityMode = eEntityMode.Idle;
                    
                    // Only an accepted dialog writes its model back, as a single state change.
                    // Cancelling leaves the stored tool untouched.
                    if (dialogVM.DialogResult) {
                        this.TrackableSetItem.SetState(dialogVM.GetModel()).Do();
                    }
                    // This cleanup runs on both the accept and the cancel path, so the temporary
                    // tool never outlives the dialog.
                    toolManager.RemoveTempPlaneIntersectionCalculatorTool(tempToolEntity);

                    IsEditing = false;
                    dialogVM.Dispose();
                    complete();
                };

                dialogLauncher.ShowDialog(dialogVM, false, false);
            }, null);

            DeleteCommand = _commandBuilder.CreateCommand("Delete plane intersection calculator tool", () => GetDeleteAction().Do(), null);

            // Appends a deep clone, so the copy shares no objects with the original and later
            // edits to one do not reach the other.
            CopyToolCommand = _commandBuilder.CreateCommand("Copy plane intersection calculator tool",
                () => toolManager.PlaneIntersectionCalculatorTools
                .Append(ProtoReference<PlaneIntersectionCalculatorToolEntityInfo>.Create(Serializer.DeepClone(Tool)))
                .Rename("Copy plane intersection calculator tool")
                .Do(),
                null);
        }

        public void Dispose() {
            TrackableSetItem.ValueChanged -= this.OnToolEntityInfoChanged;
            _commandBuilder.Dispose();
        }

        /// <summary>
        /// Recomputed from the two poles on every read; nothing is cached.
        /// </summary>
        public Maybe<Plane> Plane => ComputePlane(Tool.Pole1.ToData(), Tool.Pole2.ToData());

        /// <summary>
        /// Each pole defines a plane. The bearing where the two planes intersect becomes the pole
        /// of the returned plane, and None is returned when the planes yield no bearing.
        /// </summary>
        public static Maybe<Plane> ComputePlane(TrendPlunge pole1, TrendPlunge pole2) {
            Maybe<TrendPlunge> intersectionPlane = new Plane(pole1).GetIntersectionBearing(new Plane(pole2));
            
            if (!intersectionPlane.HasValue) {
                return Maybe<Plane>.None;
            }
            return new Plane(intersectionPlane.Value);
        }

        /// <summary>
        /// Every exposed property reads through the tracked value, so one change can alter all of
        /// them.
        /// </summary>
        private void OnToolEntityInfoChanged(PlaneIntersectionCalculatorToolEntityInfo tool) {
            OnPropertyChanged(nameof(Tool));
            OnPropertyChanged(nameof(IsVisible));
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(Color));
            OnPropertyChanged(nameof(Plane));
        }

        public ITrackableSetItem<PlaneIntersectionCalculatorToolEntityInfo> TrackableSetItem { get; }

        public PlaneIntersectionCalculatorToolEntityInfo Tool => TrackableSetItem.Value;

        public IStateChangingActionContext GetDeleteAction() => TrackableSetItem.RemoveSelf();

        [ObservableProperty]
        private bool isParentVisible;

        /// <summary>
        /// View-only state that is never written to the stored record.
        /// </summary>
        private bool isEditing;
        public bool IsEditing {
            get => isEditing;
            set {
                isEditing = value;
                // IsVisible depends on this flag, so its change is announced here.
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public bool IsVisible {
            // Example: a stored IsVisible of true while a dialog is open gives false.
            get => TrackableSetItem.Value.IsVisible && !IsEditing;
            set {
                // The record is cloned so the current value is not mutated before SetState commits
                // the change. The setter writes only the stored flag, so while editing the getter
                // still returns false.
                var newTool = Serializer.DeepClone(TrackableSetItem.Value);
                newTool.IsVisible = value;
                TrackableSetItem.SetState(newTool).Do();
            }
        }

        public Color Color {
            get => TrackableSetItem.Value.Color;
            set {
                var newTool = Serializer.DeepClone(TrackableSetItem.Value);
                newTool.Color = value;
                TrackableSetItem.SetState(newTool).Do();
            }
        }

        public IRelayCommand EditToolCommand { get; }
        public IRelayCommand DeleteCommand { get; }
        public IRelayCommand CopyToolCommand { get; }

        public string Name => TrackableSetItem.Value.Name;

        public IEnumerable<ContextMenuItemModel> GetContextMenuItems() {
            var items = new List<ContextMenuItemModel>();

            // While editing, no items are offered, so edit, delete or copy cannot start during an
            // open dialog.
            if (!IsEditing) {
                items.Add(ContextMenuBuilder.CreateEditItem(EditToolCommand, "Plane Intersection Calculator Tool", IconLibraryMap.EditTool.Name));
                items.Add(ContextMenuBuilder.CreateDeleteItem(DeleteCommand, "Plane Intersection Calculator Tool", IconLibraryMap.ToolDelete.Name));
                items.Add(ContextMenuBuilder.CreateCopyItem(CopyToolCommand, "Plane Intersection Calculator Tool", IconLibraryMap.FileCopy.Name));
            }

            return items;
        }
    }
}

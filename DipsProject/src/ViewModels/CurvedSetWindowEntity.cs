/*
 * Represents a set defined by a curved pole window as a visibility entity with edit and delete
 * commands and a context menu. Editing runs as a tracked operation: it marks this entity and its
 * grouped SetEntity as editing, adds a temporary window entity through the SetManager, and shows a
 * dialog through a launcher obtained by message. When the dialog closes, an accepted result is
 * written back through the trackable set item, the temporary entity is removed, the editing flags
 * are cleared and the operation is completed. Assigning CurvedWindow also writes through the
 * trackable item.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsData.FeatureAnalysis;
using DipsProject.Commands;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace DipsProject.ViewModels
{
    public class CurvedSetWindowEntity : SetWindowEntity, IDeletableVisibilityObject, IContextMenuProvider
    {
        private readonly CommandBuilder _commandBuilder;

        public CurvedSetWindowEntity(ITrackableSetItem<SetEntityInfo> objectReference, SettableState<Color> color, SettableState<SetWindowEntityVisibility> options, IVisibilityObjectManager manager, IOperationManager operationManager, IUndoRedoManager undoRedoManager, SetManager setManager, DynamicValue<eOrientationConvention> reportingOrientationConvention, StateTrackedSet<SetEntityInfo> sets, DynamicValue<eVectorMode> vectorMode)
            : base(objectReference, color, options, manager, vectorMode)
        {
            _commandBuilder = new CommandBuilder(operationManager, undoRedoManager);

            // The launcher is requested once at construction through the default messenger and
            // reused for every edit.
            var dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;

            // Editing is only allowed while the vector mode equals its default value.
            EditSetCommand = _commandBuilder.CreateCommand(
                operationName: "Edit curved set window",
                operation: complete =>
                {
                    IsEditing = true;

                    // First throws if no SetEntity is grouped with this window, so editing
                    // requires that grouping.
                    var setEntity = VisibilityObjectManager.GetAllGroupedObjects(this)
                        .OfType<SetEntity>()
                        .First();

                    TempWindowEntity tempSetWindowEntity;
                    setEntity.IsEditing = true;

                    {
                        var tempWindowEntityInfo = new EntityManager.TempSetWindowInfo(
                            Color, Name, Window, Settings);

                        // The dialog works on a temporary window built from the current color,
                        // name, window and settings, so the stored set stays unchanged until the
                        // dialog is accepted.
                        tempSetWindowEntity = setManager.AddTempSetWindow(tempWindowEntityInfo);
                        tempSetWindowEntity.EntityMode = eEntityMode.Edit;
                    }

                    // The name check rejects an ID used by any other tracked set, ignoring case;
                    // this set is excluded by its proto reference, so keeping its own name passes.
                    // Example: with another set named "J1", typing "j1" is rejected.
                    var dialogVM = new CurvedSetWindowDialogVM(tempSetWindowEntity,
                                                               Settings,
                                                               reportingOrientationConvention,
                                                               name => !sets.GetAllTrackedStates.Where(x => x.GetProtoReference() != TrackableSetItem.GetProtoReference()).Any(x => String.Equals(x.Value.ID, name, StringComparison.OrdinalIgnoreCase)));

                    dialogVM.Closing += (o, e) =>
                    {
                        tempSetWindowEntity.EntityMode = eEntityMode.Idle;

                        if (dialogVM.DialogResult)
                        {
                            var updatedSetInfo = new SetEntityInfo
                            {
                                Color = setEntity.Color,
                                ID = dialogVM.Name,
                                SetWindowEntityInfo = dialogVM.GetModel()
                            };

                            // The color is kept from the grouped SetEntity; only the ID and window
                            // model come from the dialog.
                            TrackableSetItem.SetState(updatedSetInfo).Do();
                        }

                        // Cleanup runs whether or not the dialog was accepted.
                        setManager.RemoveTempSetWindow(tempSetWindowEntity);
                        IsEditing = false;
                        setEntity.IsEditing = false;
                        dialogVM.Dispose();

                        // complete is called only here, so the edit operation stays open until the
                        // dialog closes.
                        complete();
                    };

                    dialogLauncher.ShowDialog(dialogVM);
                },
                canExecute: () => vectorMode.Value == default(eVectorMode));

            DeleteCommand = _commandBuilder.CreateCommand(
                operationName: "Delete set",
                operation: () => GetDeleteAction().Do());
        }

        public override void Dispose()
        {
            base.Dispose();
            _commandBuilder.Dispose();
        }

        //IVisibilityObject
        public IStateChangingActionContext GetDeleteAction()
        {
            return TrackableSetItem.RemoveSelf();
        }

        //IDeletableVisibilityObject
        public IRelayCommand EditSetCommand { get; }
        public IRelayCommand DeleteCommand { get; }

        public DipsAPI.CurvedWindow CurvedWindow
        {
            get
            {
                return TrackableSetItem.Value.SetWindowEntityInfo.CurvedSetWindow;
            }
            set
            {
                // The current info is read, its curved window replaced and the result submitted
                // through SetState(...).Do(); the name, window and settings notifications then let
                // bindings reread those values.
                SetEntityInfo setEntityInfo = TrackableSetItem.Value;
                setEntityInfo.SetWindowEntityInfo.CurvedSetWindow = value;
                var updatedSetEntityInfo = setEntityInfo;

                TrackableSetItem.SetState(updatedSetEntityInfo).Do();
                OnPropertyChanged("Name");
                OnPropertyChanged(nameof(Window));
                OnPropertyChanged(nameof(Settings));
            }
        }

        /// <summary>
        /// A new data-layer window is built from the two corners on every read, so a change made
        /// through CurvedWindow shows up on the next read.
        /// </summary>
        public override IPoleWindow Window => new DipsData.FeatureAnalysis.CurvedWindow(CurvedWindow.FirstCorner.ToData(),
                                                               CurvedWindow.SecondCorner.ToData());


        public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
        {
            var items = new List<ContextMenuItemModel>();

            // While editing, the menu is empty, so neither a second edit nor a delete can start
            // during an open dialog.
            if (!IsEditing)
            {
                items.Add(ContextMenuBuilder.CreateEditItem(
                    EditSetCommand,
                    "Curved Set Window",
                    DipsIconLibraryMap.SetEdit.Name));
                items.Add(ContextMenuBuilder.CreateDeleteItem(
                    DeleteCommand,
                    "Curved Set Window",
                    DipsIconLibraryMap.SetDelete.Name));
            }

            return items;
        }
    }
}

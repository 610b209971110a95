/*
 * View model for the stereonet overlay layer, backed by two settable states: one for visibility
 * and one for the overlay settings. Property setters write through those states, and
 * PropertyChanged is raised only from the states' ValueChanged handlers. EditOverlayCommand opens
 * a dialog initialised from the current values. When the dialog result is true, it applies the new
 * settings and visibility together as one chained change. Dispose detaches both handlers and
 * disposes the command builder.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsProject.Commands;
using ProtoBuf;
using LORRAVIA.CommonCode;
using System.Collections.Generic;
using System.Drawing;

namespace DipsProject.ViewModels
{
    public class StereonetOverlayEntity : ObservableObject, IVisibilityObject, IDisposable
    {
        public StereonetOverlayEntity(SettableState<bool> isVisible, SettableState<StereonetOverlaySettings> settings, IOperationManager operationManager, IUndoRedoManager undoRedoManager) 
        {
            // The builder is created first because the edit command below is built from it, and
            // Dispose releases it.
            _commandBuilder = new(operationManager, undoRedoManager);

            this.isVisible = isVisible;
            this.isVisible.ValueChanged += OnIsVisibleChanged;
            this.settings = settings;
            this.settings.ValueChanged += OnSettingsChanged;

            // The dialog launcher is requested once through the default weak-reference messenger
            // at construction and captured by the command lambda, so a responder must already be
            // registered when this object is created.
            var dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;

            EditOverlayCommand = _commandBuilder.CreateCommand("Stereonet overlay options", complete => 
            {
                var vm = new StereonetOverlayDialogVM(this.isVisible.Value, this.settings.Value);
                // The command's completion callback is tied to the dialog's Closing event rather
                // than to the end of this lambda.
                vm.Closing += (o, e) => complete.Invoke();

                dialogLauncher.ShowDialog(vm, true, false);
                if (vm.DialogResult) 
                { 
                    // Append joins the visibility change to the settings change so a single Do
                    // applies both; nothing is written when the dialog result is false.
                    settings.SetState(vm.GetModel()).Append(isVisible.SetState(vm.ShowStereonetOverlay)).Do();
                } 
            }, null);
        }

        private readonly CommandBuilder _commandBuilder;
        public readonly SettableState<bool> isVisible;
        public readonly SettableState<StereonetOverlaySettings> settings;

        public void Dispose()
        {
            isVisible.ValueChanged -= OnIsVisibleChanged;
            settings.ValueChanged -= OnSettingsChanged;
            _commandBuilder.Dispose();
        }

        public string Name => "Stereonet Overlay";

        private void OnIsVisibleChanged(bool isVisible)
        {
            OnPropertyChanged(nameof(IsVisible));
        }
        private void OnSettingsChanged(StereonetOverlaySettings settings)
        {
            // StereonetOverlaySettings, Color and OverlayOption are raised so all bindings to the
            // settings are notified by this handler.
            OnPropertyChanged(nameof(StereonetOverlaySettings));
            OnPropertyChanged(nameof(Color));
            OnPropertyChanged(nameof(OverlayOption));
        }

        public bool IsVisible
        {
            get => isVisible.Value;
            set => isVisible.SetState(value).Do();
        }
        public Color Color 
        {
            get => settings.Value.Color;
            set 
            {
                // Color and Option live inside one settings object, so each setter deep-clones it,
                // changes one member and sets the whole clone, leaving the existing value
                // unmutated.
                var updatedSettings = Serializer.DeepClone(settings.Value);
                updatedSettings.Color = value;
                settings.SetState(updatedSettings).Do();
            }
        }
        public StereonetOverlayOptionVM OverlayOption
        {
            // The stored enum value is converted to its option view model through the same
            // EnumViewModel helper that supplies OverlayOptions.
            get => EnumViewModel<eStereonetOverlayOption, StereonetOverlayOptionVM>.FromEnumValue(settings.Value.Option);
            set
            {
                // This uses the same clone-and-replace approach as Color, storing the chosen view
                // model's enumValue.
                var updatedSettings = Serializer.DeepClone(settings.Value);
                updatedSettings.Option = value.enumValue;
                settings.SetState(updatedSettings).Do();
            }
        }
        public StereonetOverlaySettings StereonetOverlaySettings => settings.Value;
        public IEnumerable<StereonetOverlayOptionVM> OverlayOptions => EnumViewModel<eStereonetOverlayOption, StereonetOverlayOptionVM>.AllOptions;
        public IRelayCommand EditOverlayCommand { get; }
    }
}

/*
 * Registers developer UI commands in a shared lookup under their generated command names and
 * implements their handlers. One handler returns the active operation to idle, one broadcasts a
 * message asking for a progress window, and one builds a two-column coordinate editor with fixed
 * sample points and shows it through the injected dialog launcher, resetting to idle when it
 * closes.
 */
using System.Collections;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using IxroLia;
using LORRAVIA.CommonCode;

#nullable enable
namespace DipsProject
{
    public sealed partial class DeveloperCommands : 
        CommandList
    {
        /// <summary>
        /// Set once by the constructor and used only to show the coordinate editor.
        /// </summary>
        private IDialogLauncher dialogLauncher;

        public override void CreateCommands(
            Dictionary<string, IUICommandModel> lookup)
        {
            // Keys match the properties that [RelayCommand] generates from the method names, so
            // SetIdle is looked up as SetIdleCommand.
            CommandManager.AddCommandToLookup(nameof (SetIdleCommand), new UICommandModel(nameof (SetIdleCommand), "Set Idle", "Set idle state", "Clears the current operation", string.Empty, (IRelayCommand) this.SetIdleCommand), lookup);
            CommandManager.AddCommandToLookup(nameof (ProgressWindowCommand), new UICommandModel(nameof (ProgressWindowCommand), "Progress Window", "Launch progress window", "Launch progress window", string.Empty, (IRelayCommand) this.ProgressWindowCommand), lookup);
            CommandManager.AddCommandToLookup(nameof (ProgressWindowCommand), new UICommandModel(nameof (ProgressWindowCommand), "Progress Window", "Launch progress window", "Launch progress window", string.Empty, (IRelayCommand) this.ProgressWindowCommand), lookup);
            CommandManager.AddCommandToLookup(nameof (EditCoordinatesWindowCommand), new UICommandModel(nameof (EditCoordinatesWindowCommand), "Edit Coordinates Window", "Launch edit coordinates window", "Launch edit coordinates window", string.Empty, (IRelayCommand) this.EditCoordinatesWindowCommand), lookup);
        }

        public DeveloperCommands(
            IActiveOpViewRetriever avr,
            IDialogLauncher dialogLauncher)
            : base(avr)
        {
            this.dialogLauncher = dialogLauncher;
        }

        [RelayCommand]
        private void SetIdle(object param)
        {
            // Either the view retriever or its operation manager may be null, and in that case the
            // command does nothing.
            var avtr = avr;
            if (avtr == null)
                return;
            avtr.OperationManager?.SetIdleState();
        }

        [RelayCommand]
        private void ProgressWindow(object param)
        {
            // The default weak-reference messenger delivers this to whichever receivers are
            // registered for it, so the window only opens if one exists.
            WeakReferenceMessenger.Default.Send<LaunchProgressWindowMessage>(new LaunchProgressWindowMessage());
        }

        [RelayCommand]
        private void EditCoordinatesWindow(object param)
        {
            // Both columns hold doubles in the length unit, and they are flagged numeric only when
            // that unit's format is Numeric.
            List<ColumnHeader> coordinateHeaders = new() {
                new ColumnHeader("X", DipsAPI.UnitDefinition.LengthMeter.Unit, DipsAPI.UnitDefinition.LengthMeter.UnitFormat == DipsAPI.eUnitFormat.Numeric, typeof(double)),
                new ColumnHeader("Y",  DipsAPI.UnitDefinition.LengthMeter.Unit, DipsAPI.UnitDefinition.LengthMeter.UnitFormat == DipsAPI.eUnitFormat.Numeric, typeof(double)),
            };

            // Each row is one point with X then Y, matching the header order, giving (1, 2) and
            // (3, 4).
            List<IList> points = new() { new double[] { 1.0, 2.0 }, new double[] { 3.0, 4.0 } };

            EditCoordinatesDialogVM dialog = new(coordinateHeaders, points);


            // Runs on every close, whatever the dialog's outcome, so the operation always returns
            // to idle.
            dialog.Closing += (o, e) =>
            {
                avr?.OperationManager?.SetIdleState();
            };

            this.dialogLauncher.ShowDialog(dialog, true, false);
        }
    }
}

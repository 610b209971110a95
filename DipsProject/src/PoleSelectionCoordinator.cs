using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsComputeFlow.Data;
using DipsProject.ViewModels;
using LORRAVIA.CommonCode;
using LORRAVIA.IconLibrary;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DipsProject
{
    /// <summary>
    /// Coordinates pole selection between the Stereonet 2D view and the Processed Data grid.
    /// </summary>
    public class PoleSelectionCoordinator : IDisposable, IContextMenuProvider
    {
        /// <summary>
        /// Re-entrancy guard. While one side's change is being forwarded, the resulting echo from
        /// the other side is ignored, which stops grid and stereonet from ping-ponging selections.
        /// </summary>
        private bool _isProcessingSelection;
        private readonly DipsStereonet2DUCViewModel _stereonetVM;
        private readonly ProcessedDataVM _processedDataVM;

        public PoleSelectionCoordinator(DipsStereonet2DUCViewModel stereonetViewModel, ProcessedDataVM processedDataVM)
        {
            _stereonetVM = stereonetViewModel ?? throw new ArgumentNullException(nameof(stereonetViewModel));
            // The grid replaces any previous callback with this coordinator's. Dispose clears the
            // callback again.
            _processedDataVM = processedDataVM ?? throw new ArgumentNullException(nameof(processedDataVM));

            // Wire up the grid callback so ProcessedDataVM can tell us when the user selects rows
            _processedDataVM.GridSelectionChangedCallback = OnGridSelectionChanged;

            // Listen for selection changes in the view (poles selected in the stereonet)
            WeakReferenceMessenger.Default.Register<SelectionChangedMessage>(this, OnViewSelectionChanged);
        }

        #region IContextMenuProvider

        public IEnumerable<ContextMenuItemModel> GetContextMenuItems()
        {
            var items = new List<ContextMenuItemModel>();

            // Only show cancel when in selection mode
            if (_stereonetVM.IsPoleSelectionModeActive)
            {
                items.Add(
                    ContextMenuBuilder.CreateCancelItem(
                        new RelayCommand(CancelPoleSelection),
                        IconLibraryMap.EditCancel.Name));
            }

            return items;
        }

        private void CancelPoleSelection()
        {
            _stereonetVM.IsPoleSelectionModeActive = false;
        }

        #endregion

        /// <summary>
        /// Called when the user selects rows in the Processed Data grid.
        /// Sends a message to find and select the corresponding visuals in the Stereonet.
        /// </summary>
        private void OnGridSelectionChanged(IReadOnlyList<PoleWithExtraData> selectedPoles)
        {
            // Grid selections are forwarded only while pole selection mode is active.
            if (!_stereonetVM.IsPoleSelectionModeActive || _isProcessingSelection)
            {
                return;
            }

            try
            {
                _isProcessingSelection = true;

                // Send a message to find and select corresponding visuals.
                WeakReferenceMessenger.Default.Send(
                    new RequestSelectionInViewMessage(
                        selectedPoles.Select(p => (object)p).ToList()));
            }
            finally
            {
                // The flag is reset in a finally block, so an exception thrown by a handler cannot
                // leave synchronization permanently blocked.
                _isProcessingSelection = false;
            }
        }

        /// <summary>
        /// Handles selection changes from the Stereonet view (when poles are clicked/selected).
        /// Forwards the selected poles to ProcessedDataVM for grid synchronization.
        /// </summary>
        private void OnViewSelectionChanged(object recipient, SelectionChangedMessage message)
        {
            if (_isProcessingSelection || !_stereonetVM.IsPoleSelectionModeActive)
            {
                return;
            }

            // Selected visuals that are not poles are dropped before the list is passed to the
            // grid.
            var selectedPoles = message.Value.OfType<PoleWithExtraData>().ToList();

            try
            {
                _isProcessingSelection = true;

                // Delegate to ProcessedDataVM for grid selection
                _processedDataVM?.RequestGridSelectionCallback?.Invoke(selectedPoles);
            }
            finally
            {
                _isProcessingSelection = false;
            }
        }

        /// <summary>
        /// This unhooks both directions. Without it, the grid would keep calling into a disposed
        /// coordinator.
        /// </summary>
        public void Dispose()
        {
            _processedDataVM.GridSelectionChangedCallback = null;
            WeakReferenceMessenger.Default.Unregister<SelectionChangedMessage>(this);
        }
    }
}

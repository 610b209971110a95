/*
 * Keeps a visibility tree in step with the active document and with the selection in the view.
 * When the active document view changes and can provide visibility objects, the tree is refilled
 * from it. A selection made in the tree asks the view to select the same items and updates the
 * properties pane. A selection coming from the view replaces the tree selection without sending a
 * request back. The expand and collapse commands only call callbacks that the view sets.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using LORRAVIA.CommonCode;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DipsProject.ViewModels
{
    public partial class VisibilityTreeViewModel : ObservableObject, IExpandCollapseViewModel
    {
        /// <summary>
        /// Each refill replaces the whole list rather than editing it, so bindings learn of the
        /// change only through PropertyChanged raised for treeItems.
        /// </summary>
        public List<IVisibilityObject> treeItems { get; set; } = new();
        private readonly ObservableCollection<IVisibilityObject> selectedTreeItems = new();
        [ObservablePropertyAttribute]
        private bool showExpandCollapseButtons = true;
        
        /// <summary>
        /// Set while OnSelectionChanged rewrites SelectedTreeItems, so the CollectionChanged events
        /// this causes don't send a selection request back to the view.
        /// </summary>
        private bool _isProcessingSelection = false;

        public VisibilityTreeViewModel()
        {
            // Every Clear and Add raises this event, so one tree change can fire it several times.
            SelectedTreeItems.CollectionChanged += (_, _) => OnSelectedTreeItemsChanged();

            WeakReferenceMessenger.Default.Register<ActiveDocumentViewChangedMessage>(this,
                (r, m) => OnActiveDocumentViewChangedMessage(m));

            WeakReferenceMessenger.Default.Register<SelectionChangedMessage>(this,
                (r, m) => OnSelectionChanged(m));
        }

        public Action? ExpandAllCallback { get; set; }
        public Action? CollapseAllCallback { get; set; }

        [RelayCommand]
        private void ExpandAll() => ExpandAllCallback?.Invoke();

        [RelayCommand]
        private void CollapseAll() => CollapseAllCallback?.Invoke();

        public ObservableCollection<IVisibilityObject> SelectedTreeItems => selectedTreeItems;

        private void FillVisibilityTree(IProvideVisibiltyObjects provider)
        {
            treeItems = null;
            OnPropertyChanged(nameof(treeItems));
            treeItems = new List<IVisibilityObject>(provider.GetVisibilityObjects());
            OnPropertyChanged(nameof(treeItems));
        }

        private void OnActiveDocumentViewChangedMessage(ActiveDocumentViewChangedMessage m)
        {
            // A document view that can't provide visibility objects leaves the current tree
            // unchanged.
            if (m.Value is IProvideVisibiltyObjects asContentTreeFactory)
            {
                FillVisibilityTree(asContentTreeFactory);
            }
        }

        private void OnSelectedTreeItemsChanged()
        {
            if (_isProcessingSelection) return;

            // The selection is copied into a list at this point, so later changes to the tree
            // selection don't alter the message.
            var selectedItemsList = SelectedTreeItems.Cast<object>().ToList();
            WeakReferenceMessenger.Default.Send(new RequestSelectionInViewMessage(selectedItemsList));
            SendActiveProperties();
        }

        /// <summary>
        /// The properties pane (and the commands that edit or delete what is selected) gets an
        /// item only for exactly one selection; none or several clear it with null.
        /// </summary>
        private void SendActiveProperties()
        {
            WeakReferenceMessenger.Default.Send(new ActivePropertiesViewModelChangedMessage(SelectedTreeItems.Count == 1 ? SelectedTreeItems[0] : null));
        }

        private void OnSelectionChanged(SelectionChangedMessage m)
        {
            _isProcessingSelection = true;
            try
            {
                SelectedTreeItems.Clear();
                // Items in the message that aren't visibility objects are dropped.
                foreach (var item in m.Value.OfType<IVisibilityObject>())
                {
                    SelectedTreeItems.Add(item);
                }
            }
            finally
            {
                // Reset in finally, so an exception during the rewrite doesn't leave tree
                // selection changes silenced.
                _isProcessingSelection = false;
            }
            // What the view selected is the selection the properties pane and the commands see,
            // as one selected in the tree is; only the request back to the view is skipped.
            SendActiveProperties();
        }
    }
}

/*
 * View model for a resizable dialog that lists property groups and shows the view model of the
 * selected group as its content. Items are added through SetItems after construction, and SetItems
 * also picks the selection. The defaults command asks the view model of each group that supports
 * defaults to either restore or save them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace LORRAVIA.CommonCode
{
    public partial class GroupedPropertyWindowVM : DialogViewModelBase, IResizableDialogViewModel
    {
        private PropertyListItemGroup selectedProp;
        public PropertyListItemGroup SelectedProp 
        {
            get => selectedProp;
            set
            {
                // While the current page reports validation errors, the selection is left
                // unchanged, so the user stays on the invalid page.
                if (HasViewValidationErrors)
                {
                    return;
                }

                selectedProp = value;

                OnPropertyChanged(nameof(SelectedProp));
                // Content is derived from the selection, so it must be announced whenever the
                // selection changes.
                OnPropertyChanged(nameof(Content));
            }
        }

        public object Content
        {
            get
            {
                if (selectedProp != null)
                {
                    return selectedProp.viewModel;
                }
                else return null;
            }
        }

        public List<PropertyListItemGroup> items { get; set; } = new List<PropertyListItemGroup>();

        [ObservableProperty]
        bool defaultsButtonVisible;

        public double DialogWidth { get; set; } = 600;

        public double DialogHeight { get; set; } = 400;

        [ObservableProperty]
        string title;

        public GroupedPropertyWindowVM(string title)
        {
            // Setting the backing field directly skips the generated Title notification, which is
            // why DefaultTitle is announced explicitly.
            this.title = title;
            OnPropertyChanged(nameof(DefaultTitle));
            // items is still empty at this point, so the selection starts as null.
            SelectedProp = items.FirstOrDefault();
        }

        public void SetItems(IList<PropertyListItemGroup> newItems, PropertyListItemGroup toSelect = null)
        {
            // New items are appended to any that are already present; with no toSelect, the first
            // item overall is selected.
            items.AddRange(newItems);
            SelectedProp = toSelect == null ? items.FirstOrDefault() : toSelect;
        }

        public override string DefaultTitle
        {
            get
            {
                return Title;
            }
        }

        [RelayCommand]
        void DefaultButton()
        {
            var dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;
            DefaultsDlgVM defaultsVM = new DefaultsDlgVM((string)null);

            dialogLauncher?.ShowDialog(defaultsVM);

            if (defaultsVM.DialogResult)
            {
                foreach (var pli in this.items)
                {
                    if (pli.viewModel is IHaveDefaults viewModel)
                    {
                        if (defaultsVM.RestoreOriginal)
                            viewModel.restore_defaults();
                        else
                            viewModel.set_current_defaults();
                    }
                }
            }
        }

        public bool isResizable => true;
    }
}

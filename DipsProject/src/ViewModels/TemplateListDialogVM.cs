/*
 * Manages a list of named templates in a resizable dialog and delegates storage to four callbacks
 * supplied by the caller: import loads a model from a path, export writes one to a path, remove
 * deletes one, and replace stores a changed or new model. Each command updates the caller's store
 * through a callback and also the observable Items list that the view shows. Delete, rename and
 * export need a selection, and their enabled state is refreshed whenever the selection or the list
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels
{
    public partial class TemplateListDialogVM: DialogViewModelBase, IResizableDialogViewModel
    {
        public bool isResizable => true;
        public double DialogWidth => 300;
        public double DialogHeight => 400;

        public TemplateListDialogVM(
            IEnumerable<IHaveName> templates,
            Func<string, IHaveName> import,// given a filepath, return the loaded model
            Action<IHaveName, string> export,// given a model and a filepath
            Action<IHaveName> remove,// given a model, remove it
            Action<IHaveName, IHaveName> replace,// given original model and new model, replace or add model
            string? fileExtension)
        {
            this.import = import;
            this.export = export;
            this.remove = remove;
            this.replace = replace;
            this.fileExtension = fileExtension;
            Items = new ObservableCollection<IHaveName>(templates);
            // Every add or remove in Items re-evaluates the selection-dependent commands, which
            // covers the changes made by Delete and Import.
            Items.CollectionChanged += (s, e) => UpdateCommandStates();
        }

        public override string DefaultTitle => "Template Manager";

        public ObservableCollection<IHaveName> Items { get; }
        
        private IHaveName? _selectedItem;
        public IHaveName? SelectedItem
        {
            get => _selectedItem;
            set
            {
                // Assigning the item that is already selected raises nothing. A new value notifies
                // the view and then refreshes the command states, because IsSelected depends on
                // it.
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    OnPropertyChanged(nameof(SelectedItem));
                    UpdateCommandStates();
                }
            }
        }

        private bool IsSelected() => SelectedItem != null;

        private readonly Func<string, IHaveName> import;
        private readonly Action<IHaveName, string> export;
        private readonly Action<IHaveName> remove;
        private readonly Action<IHaveName, IHaveName> replace;
        private readonly string? fileExtension;

        // Delete
        [RelayCommand(CanExecute = nameof(IsSelected))]
        public void Delete()
        {
            if (SelectedItem != null)
            {
                // The remove callback runs while SelectedItem still refers to the item. Removing
                // it from Items afterwards raises CollectionChanged, which refreshes the command
                // states.
                remove(SelectedItem);
                Items.Remove(SelectedItem);
            }
        }

        // Rename
        [RelayCommand(CanExecute = nameof(IsSelected))]
        public void Rename()
        {
            if (SelectedItem != null)
            {
                var dialog = new RenameDialogVM(SelectedItem.Name);
                WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response.ShowDialog(dialog);
                // The name changes only when the rename dialog reports a true DialogResult; the
                // dialog starts with the current name.
                if (dialog.DialogResult)
                {
                    SelectedItem.Name = dialog.Name;
                    // The item is passed as both the original and the new model, so the callback
                    // replaces it with itself, now carrying the new name.
                    replace(SelectedItem, SelectedItem);
                }
            }
        }

        // Import
        [RelayCommand]
        public void Import()
        {
            var dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
            // The filter uses the file dialog's description|pattern form. For an extension ".xyz"
            // it becomes "Template files (*.xyz)|*.xyz", and a null extension falls back to all
            // files.
            var filter = fileExtension != null ? $"Template files (*{fileExtension})|*{fileExtension}" : "All Files (*.*)|*.*";
            if (dialogLauncher.ShowOpenFileDialog(out var result, filter, multiSelect: true)) // Allow multiple selection
            {
                foreach (var filePath in result) // Iterate over selected files
                {
                    var importedItem = import(filePath);
                    // Taken names are collected again for each file after the earlier files were
                    // added, so earlier files from the same batch count as taken when the unique
                    // name is generated.
                    var names = Items.Select(x => x.Name).ToList();
                    importedItem.Name = NameGenerationHelper.GenerateUniqueImportName(importedItem.Name, names);
                    // The imported model is registered through replace with itself as the original
                    // before it is added to the list the view shows.
                    replace(importedItem, importedItem);
                    Items.Add(importedItem);
                }
            }
        }

        // Export
        [RelayCommand(CanExecute = nameof(IsSelected))]
        public void Export()
        {
            var dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
            var filter = fileExtension != null ? $"Template files (*{fileExtension})|*{fileExtension}" : "All Files (*.*)|*.*";
            if (dialogLauncher.ShowSaveFileDialog("Template", filter, out var filePath))
            {
                // The null-forgiving SelectedItem relies on the command's CanExecute guard that an
                // item is selected.
                export(SelectedItem!, filePath);
            }
        }

        /// <summary>
        /// Import is not refreshed here because it has no CanExecute condition.
        /// </summary>
        private void UpdateCommandStates()
        {
            DeleteCommand.NotifyCanExecuteChanged();
            RenameCommand.NotifyCanExecuteChanged();
            ExportCommand.NotifyCanExecuteChanged();
        }
    }
}

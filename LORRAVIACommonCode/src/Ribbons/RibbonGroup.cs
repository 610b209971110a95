/*
 * Model of a ribbon tab group: a named list of item models with an icon, which also acts as an
 * ICommand whose Execute does nothing and whose CanExecute always returns true. The contextual
 * variant lets its owner supply a delegate that decides visibility from a given object.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace LORRAVIA.CommonCode.Ribbons
{
    public partial class RibbonTabGroupModel : ObservableObject, ICommand
    {
        public event EventHandler _canExecuteChanged;

        /// <summary>
        /// Only while this is set does each CanExecute query raise CanExecuteChanged; it starts
        /// false.
        /// </summary>
        private bool enableCaptionCanExecute = false;

        [ObservableProperty]
        private bool isVisible = true;

        public virtual string Icon { get; set; } = string.Empty;

        public RibbonTabGroupModel()
        {
            // Created here so that Clear and AddRange can use the collection without a null check.
            Commands = new ObservableCollection<RibbonItemModel>();
        }

        public virtual string Name { get; set; }

        public ObservableCollection<RibbonItemModel> Commands { get; private set; }

        public void Clear()
        {
            Commands.Clear();
        }

        public void AddRange(IList<RibbonItemModel> newCommands)
        {
            // Appends in order without removing existing items; newCommands must be non-null.
            foreach (RibbonItemModel item in newCommands)
                Commands.Add(item);
        }
        bool ICommand.CanExecute(object parameter)
        {
            if (enableCaptionCanExecute)
            {
                _canExecuteChanged?.Invoke(this, new());
            }
            return true;
        }

        event EventHandler ICommand.CanExecuteChanged
        {
            add { _canExecuteChanged += value; }
            remove { _canExecuteChanged -= value; }
        }
        void ICommand.Execute(object parameter)
        {
        }
    }

    public class RibbonTabContextualGroupModel : RibbonTabGroupModel, IContextuallyVisible
    {
        public virtual void UpdateVisibility(object obj)
        {
            // Does nothing until visibilityUpdater is assigned.
            visibilityUpdater?.Invoke(obj);
        }

        public Action<object> visibilityUpdater { get; set; }
    }
}

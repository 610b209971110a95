using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using LORRAVIA.CommonCode.Recent;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace LORRAVIA.CommonCode.Ribbons
{
    public partial class RibbonItemModel : ObservableObject, ICommand, IRibbonItemModel, ISearchableUICommand
    {
        /// <summary>
        /// Backs the explicit ICommand.CanExecuteChanged event below.
        /// </summary>
        private event EventHandler _canExecuteChanged;
        public RibbonItemStyle ribbonStyle { get; set; } = RibbonItemStyle.Default;
        [ObservableProperty]
        private string icon;
        private string caption;

        private string _AlternateCaption;
        /// <summary>
        /// Always holds a List, which AddTags relies on when it casts.
        /// </summary>
        public IList<String> tags { get; private set; } = new List<String>();

        public RibbonItemModel()
        {
            Caption = string.Empty;
            AlternateCaption = string.Empty;
        }

        /// <summary>
        /// Assigns the icon field directly, so no property change is raised during construction.
        /// </summary>
        public RibbonItemModel(IUICommandModel uiCommand, string icon, string caption, string alternateCaption = "")
        {
            this.uiCommand = uiCommand;
            this.icon = icon;
            this.Caption = caption;
            AlternateCaption = alternateCaption;
        }

        public virtual string Caption
        {
            get
            {
                return this.caption;
            }
            set
            {
                SetProperty(ref caption, value, nameof(Caption));
            }
        }

        public virtual string AlternateCaption
        {
            get
            {
                // Falls back to Caption when no alternate caption is set, so the result is never
                // the empty string unless Caption is.
                if (!String.IsNullOrEmpty(_AlternateCaption))
                {
                    return _AlternateCaption;
                }
                else
                {
                    return Caption;
                }
            }
            set
            {
                // Raises no change notification, unlike Caption.
                _AlternateCaption = value;
            }
        }

        /// <summary>
        /// Derived items override this to hide themselves; the base item is always visible.
        /// </summary>
        public virtual bool isCommandVisiblility() { return true; }

        public bool IsCommandVisible
        {
            get
            {
                return isCommandVisiblility();
            }
        }

        /// <summary>
        /// The view gets no update when visibility or a computed caption changes unless this is
        /// called.
        /// </summary>
        public void RaiseUpdates()
        {
            OnPropertyChanged(nameof(IsCommandVisible));
            OnPropertyChanged(nameof(Caption));
        }

        bool enableCaptionCanExecute = false;
        /// <summary>
        /// Raised from CanExecute when enableCaptionCanExecute is set, so that the caption gets updated.
        /// </summary>
        event EventHandler ICommand.CanExecuteChanged
        {
            add { _canExecuteChanged += value; }
            remove { _canExecuteChanged -= value; }
        }

        /// <summary>
        /// If enableCaptionCanExecute is true, CanExecute raises CanExecuteChanged so that the caption is refreshed.
        /// The command can always execute.
        /// </summary>
        public virtual bool CanExecute(object parameter)
        {
            // undo/redo things will trigger this when the caption changes
            if (enableCaptionCanExecute)
            {
                // Raising the event from inside CanExecute makes the view query again, which
                // refreshes derived captions. When the flag is set, this fires on every query.
                _canExecuteChanged?.Invoke(this, new());
            }
            return true;
        }

        public virtual void Execute(object parameter)
        {
            ((ICommand)uiCommand?.relayCommand)?.Execute(parameter);
        }

        public string InputGestureText
        {
            get
            {
                return this.uiCommand == null ? null : this.uiCommand.InputGestureText;
            }
            set
            {
                if(this.uiCommand != null)
                {
                    this.uiCommand.InputGestureText = value;
                }
            }
        } 

        /// <summary>
        /// An item with no command or relay command shows as disabled, yet CanExecute above still
        /// returns true. The command is asked with the parameter a plain button's Execute hands it
        /// (none), as a command that takes a parameter refuses any other kind.
        /// </summary>
        public virtual bool IsEnabled { get
            {
                return ((ICommand)uiCommand?.relayCommand)?.CanExecute(null) ?? false;
            }
        }

        public virtual bool isPopup { get { return false; } }

        public IUICommandModel uiCommand { get; set; }

        public void AddTags(IList<String> tagsToAdd)
        {
            if (tagsToAdd != null && tagsToAdd.Count > 0 && ((List<String>)tags) != null)
                ((List<String>)tags)!.AddRange(tagsToAdd);
        }

        public virtual IList<ISearchableUICommand> searchableChildren { get { return null; } }
        /// <summary>
        /// False both when there are no children and when searchableChildren is null.
        /// </summary>
        public bool hasChildren { get { return searchableChildren?.Count > 0; } }
    }
}

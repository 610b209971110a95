/*
 * Observable models for menu entries that a menu view can bind to and a command search can walk.
 * Each item has a header, an optional command model and an observable child list. Subclasses mark
 * popup parents, checkable entries and separators, and both captions are taken straight from the
 * header.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;


namespace LORRAVIA.CommonCode
{
    public interface ISeperatorModel
    {
    }

    public partial class MenuItemModel : ObservableObject, ISearchableUICommand
    {
        public IList<string> tags { get; } = new List<string>();

        public MenuItemModel()
        {
        }

        public MenuItemModel(string header)
        {
            Header = header;
        }
        public MenuItemModel(string header, IUICommandModel commandModel) : this(header)
        {
            uiCommand = commandModel;
        }

        /// <summary>
        /// Removes every "..." and "_" from the header, so "_Save As..." becomes "Save As"; a null
        /// or empty header gives an empty string.
        /// </summary>
        public static string CleanHeader(string header)
        {
            if (header == null || string.IsNullOrEmpty(header))
                return string.Empty;
            return header.Replace("...", string.Empty).Replace("_", string.Empty);
        }

        MenuItemModelList _children = new MenuItemModelList();

        public MenuItemModelList Children
        {
            get { return _children; }
            // A null or empty value clears the current list in place, keeping the same instance,
            // and notifies only if the list held items. A different non-empty list replaces it,
            // and passing the current list does nothing.
            set
            {
                if (value == null || value.Count == 0)
                {
                    if (_children.Count > 0)
                    {
                        _children.Clear();
                        OnPropertyChanged(nameof(Children));
                    }
                }
                else if (value != _children)
                {
                    _children = value;
                    OnPropertyChanged(nameof(Children));
                }
            }
        }

        public bool hasChildren
        {
            get
            {
                return _children.Count > 0;
            }
        }

        /// <summary>
        /// Builds a new list on each access, so changes made to that list do not affect Children.
        /// </summary>
        public IList<ISearchableUICommand> searchableChildren => Children?.Cast<ISearchableUICommand>()?.ToList();

        [ObservableProperty]
        string header = "";

        public string Caption => Header;

        public string AlternateCaption => Header;

        public string InputGestureText { get; set; }


        public virtual bool IsEnabled => true;

        public virtual bool isPopup => false;

        public IUICommandModel uiCommand { get; set; }

        /// <summary>
        /// Null when the command model does not support checking.
        /// </summary>
        public ICheckableUICommandModel checkableUICommand => uiCommand as ICheckableUICommandModel;
    }

    public class NonLeafMenuItemModel: MenuItemModel
    {
        /// <summary>
        /// Marks items that open a submenu.
        /// </summary>
        public override bool isPopup => true;
    }
    public partial class CheckableMenuItemModel : MenuItemModel
    {
        [ObservableProperty]
        bool isChecked;
    }

    public class MenuSeparatorModel : MenuItemModel, ISeperatorModel
    {
    }

    public class MenuItemModelList : ObservableCollection<MenuItemModel>
    {
        public bool IsEmpty
        {
            get
            {
                return Count == 0;
            }
        }
    }
}

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// A command as the ribbon, menus, shortcuts and the search bar show it: its key name, texts,
    /// icon and the relay command that runs it. A popup that only opens its submenu has no relay
    /// command.
    /// </summary>
    public class UICommandModel : ObservableObject, IUICommandModel
    {
        private string inputGestureText = string.Empty;

        public UICommandModel()
        {
        }

        public UICommandModel(string name, string title, string caption, string description, string icon, IRelayCommand relayCommand = null)
        {
            Name = name;
            Title = title;
            Caption = caption;
            Description = description;
            Icon = icon;
            this.relayCommand = relayCommand;
        }

        public IRelayCommand relayCommand { get; set; }

        public string Name { get; set; }

        public string Title { get; set; }

        public string Caption { get; set; }

        public string Description { get; set; }

        public string Icon { get; set; }

        public string InputGestureText
        {
            get => inputGestureText;
            set
            {
                if (SetProperty(ref inputGestureText, value))
                {
                    OnPropertyChanged(nameof(DescriptionWithInputGestureText));
                }
            }
        }

        /// <summary>
        /// The description followed by the shortcut in brackets, e.g. "Save the project (Ctrl+S)";
        /// the description alone when the command has no shortcut.
        /// </summary>
        public string DescriptionWithInputGestureText =>
            string.IsNullOrEmpty(InputGestureText) ? Description : $"{Description} ({InputGestureText})";
    }

    /// <summary>
    /// A command with an on/off state, shown as a check or toggle button.
    /// </summary>
    public class CheckableUICommandModel : UICommandModel, ICheckableUICommandModel
    {
        private bool isChecked;

        public CheckableUICommandModel(bool isChecked, string name, string title, string caption, string description, string icon, IRelayCommand relayCommand)
            : base(name, title, caption, description, icon, relayCommand)
        {
            this.isChecked = isChecked;
        }

        public bool IsChecked
        {
            get => isChecked;
            set => SetProperty(ref isChecked, value);
        }
    }
}

using CommunityToolkit.Mvvm.Input;

namespace LORRAVIA.CommonCode;
/// <summary>
/// UI command metadata. Only InputGestureText is settable through this interface, even though the
/// other summaries say get or set.
/// </summary>
public interface IUICommandModel
{
    /// <summary>
    /// Gets or sets a command whose action is to execute the command the menu item represents.
    /// </summary>
    IRelayCommand relayCommand { get; }

    /// <summary>
    /// Gets or sets the Name of the command
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets or sets the display name (Title) of the command.
    /// </summary>
    string Title { get; }

    /// <summary>
    /// Gets or sets the Caption (text displayed in the UI) of the command.
    /// </summary>
    string Caption { get; }

    /// <summary>
    /// Gets or sets the Description (tooltip) of the command.
    /// </summary>
    string Description { get; }

    /// <summary>
    /// Gets or sets the InputGestureText (text representing key strokes of the command) of the command.
    /// </summary>
    string InputGestureText { get; set; }

    /// <summary>
    /// Gets the description with input gesture text of the command.
    /// </summary>
    string DescriptionWithInputGestureText { get; }

    /// <summary>
    /// Gets or sets the Icon of the command.
    /// </summary>
    string Icon { get; }
}

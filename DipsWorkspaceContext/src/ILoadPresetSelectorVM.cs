/*
 * Contract for a view model exposing bindable load-preset template items.
 */
using System.Collections.ObjectModel;

namespace DipsWorkspaceContext;

public interface ILoadPresetSelectorVM
{
    public ObservableCollection<TemplateItemModel> LoadPresetCommands { get; }
}

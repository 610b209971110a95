/*
 * Turns the templates of a stream templates provider into a list of ribbon items, one per preset,
 * each holding a command that copies that preset's Member into the preset options of whichever
 * document view is active when the command runs. The list is built in the constructor and rebuilt
 * in full whenever the provider's template collection changes, followed by a property-change
 * notice so bindings switch to the new instance.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LORRAVIA.CommonCode;
using DipsProject;
using DipsAPI;

namespace DipsWorkspaceContext
{
    public class LoadPresetSelectorVM<T> : ObservableObject, ILoadPresetSelectorVM
    {
        private readonly StreamTemplatesProvider<ProtoWithName<T>> presetsProvider;
        private readonly DynamicValue<IDocumentViewModel> activeDocumentView;
        private readonly IOperationManager operationManager;
        private readonly string icon;

        public LoadPresetSelectorVM(
              StreamTemplatesProvider<ProtoWithName<T>> presetsProvider,
              DynamicValue<IDocumentViewModel> activeDocumentView,
              IOperationManager operationManager,
              string icon)
        {
            this.presetsProvider = presetsProvider;
            this.activeDocumentView = activeDocumentView;
            this.operationManager = operationManager;
            this.icon = icon;

            // Each RelayCommand closes over its own template x, so clicking an item loads exactly
            // the preset it was built from.
            LoadPresetCommands = new ObservableCollection<TemplateItemModel>(
                presetsProvider.Templates.Select(x =>
                    new TemplateItemModel(
                        new RelayCommand(() => LoadPreset(x)),
                        icon,
                        x.Name)
                )
            );

            presetsProvider.Templates.CollectionChanged += TemplatesOnCollectionChanged;
        }

        public ObservableCollection<TemplateItemModel> LoadPresetCommands { get; private set; }

        private void TemplatesOnCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The collection is replaced rather than edited, so a binding that holds the old
            // instance sees nothing until the notice below is raised.
            LoadPresetCommands = new ObservableCollection<TemplateItemModel>(
                presetsProvider.Templates.Select(x =>
                    new TemplateItemModel(
                        new RelayCommand(() => LoadPreset(x)),
                        icon,
                        x.Name)
                )
            );
            OnPropertyChanged(nameof(LoadPresetCommands));
        }

        /// <summary>
        /// Does nothing for a null preset, no active document, or a content view model that is not
        /// IHavePresetOptions&lt;T&gt;; otherwise the assignment is wrapped in a "Load preset"
        /// operation and the manager is returned to idle.
        /// </summary>
        private void LoadPreset(ProtoWithName<T> preset)
        {
            if (preset != null && activeDocumentView.Value is not null)
            {
                if (activeDocumentView.Value.ContentViewModel is not IHavePresetOptions<T> p)
                    return;

                operationManager?.SetOperation(new Operation("Load preset"));
                p.PresetOptions = preset.Member;
                operationManager?.SetIdleState();
            }
        }
    }
}

/*
 * Holds what the properties pane shows by listening on the default weak-reference messenger.
 * Change messages set the active properties object and the active document view model, which are
 * stored in observable properties. It also answers requests for the current properties object, so
 * other code can get it without a reference to this instance.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels
{
    public partial class PropertiesPaneViewModel : ObservableObject
    {
        [ObservablePropertyAttribute]
        private object? propertiesVM;

        [ObservablePropertyAttribute]
        private IDocumentViewModel? documentViewModel;

        public PropertiesPaneViewModel()
        {
            // The lambdas ignore the recipient argument and pass the message straight to the
            // handlers below.
            WeakReferenceMessenger.Default.Register<ActivePropertiesViewModelChangedMessage>(this,
                (r, m) => OnActivePropertiesChangedMessage(m));
            WeakReferenceMessenger.Default.Register<ActiveDocumentViewChangedMessage>(this,
                (r, m) => OnActiveDocumentViewChangedMessage(m));
            // The reply is whatever the last change message set, or null if none has arrived yet.
            WeakReferenceMessenger.Default.Register<ActivePropertiesViewModelRequestMessage>(this,
                (r, m) => m.Reply(PropertiesVM));
        }

        private void OnActivePropertiesChangedMessage(ActivePropertiesViewModelChangedMessage m)
        {
            PropertiesVM = m.Value;
        }
        private void OnActiveDocumentViewChangedMessage(ActiveDocumentViewChangedMessage m)
        {
            DocumentViewModel = m.Value;
        }
    }
}

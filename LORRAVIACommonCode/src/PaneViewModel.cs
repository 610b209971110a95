using CommunityToolkit.Mvvm.ComponentModel;

namespace LORRAVIA.CommonCode
{
    using System;
    using CommunityToolkit.Mvvm.Messaging;

    /// <summary>
    /// A view model that represents a view in a pane, with a name, icon, and content. Typically used for secondary panes (not usually documents)
    /// </summary>
    public partial class PaneViewModel : ObservableObject, IPaneViewViewModel
    {
        /// <summary>
        /// Gets or sets whether the pane is active and raises a property changed event
        /// </summary>
        [ObservableProperty]
        private bool isActive;
        /// <summary>
        /// Gets or sets a Pane Content view model
        /// </summary>
        [ObservableProperty]
        private object contentViewModel;

        /// <summary>
        /// Gets or sets the height of the pane as a string (defaults to "*")
        /// </summary>
        public string PaneHeight { get; set; } = "*";

        /// <summary>
        /// Gets or sets whether the pane is visible (defaults to true). If false, the pane is typically hidden from view
        /// </summary>
        [ObservableProperty]
        private bool isVisible = true;

        /// <summary>
        /// Initializes a new instance of the<see cref="PaneViewModel"/> class.
        /// </summary>
        /// <param name="name">The name of the view.</param>
        /// <param name="iconKey">The icon key for the view.</param>
        public PaneViewModel(string name, string iconKey)
        {
            // Name and IconKey are get-only, so they are fixed for the life of the pane.
            Name = name;
            IconKey = iconKey;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PaneViewModel"/> class.
        /// </summary>
        /// <param name="name">The name of the view.</param>
        /// <param name="iconKey">The icon key for the view.</param>
        /// <param name="paneViewModel">The content of the pane, typically a view model that represents the main content of the pane.</param>
        public PaneViewModel(string name, string iconKey, object paneViewModel) : this(name, iconKey)
        {
            // Only this constructor registers for ActiveDocumentViewChangedMessage, so panes built
            // without content never receive ActiveDocumentChanged calls.
            ContentViewModel = paneViewModel;
            // The weak registration does not keep the pane alive, and the handler runs on every
            // active document change for as long as the pane lives.
            WeakReferenceMessenger.Default.Register<ActiveDocumentViewChangedMessage>(this, (r, m) => { OnActiveDocumentViewChangedMessage(m); });
        }

        /// <summary>
        /// Invokes <see cref="ActiveDocumentChanged"/> with the ActiveDocumentViewChangedMessage that represents the new active document view
        /// </summary>
        /// <param name="m">The received active document view changed message</param>
        private void OnActiveDocumentViewChangedMessage(ActiveDocumentViewChangedMessage m)
        {
            // The message is passed first and the pane second, the reverse of the usual sender and
            // args order.
            ActiveDocumentChanged?.Invoke(m, this);
        }
        /// <summary>
        /// Gets or sets an action to be called when the active document view changes
        /// </summary>
        public Action<ActiveDocumentViewChangedMessage, PaneViewModel>? ActiveDocumentChanged { get; set; }

        /// <summary>
        /// Gets the name of the pane view model
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the title of the pane view model (by default, the same as the name)
        /// </summary>
        public virtual string Title => Name;

        /// <summary>
        /// Gets the icon key for the pane view model
        /// </summary>
        public string IconKey { get; }
    }
}

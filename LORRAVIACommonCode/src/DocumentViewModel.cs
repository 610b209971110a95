namespace LORRAVIA.CommonCode
{
    using System;
    using CommunityToolkit.Mvvm.ComponentModel;
    using CommunityToolkit.Mvvm.Input;

    /// <summary>
    /// A view model that represents a document view, including its project, title, content, and header items
    /// </summary>
    public partial class DocumentViewModel : PaneViewModel, IDocumentViewModel
    {
        /// <summary>
        /// Gets or sets whether the Project should be shown in the title (defaults to true, which will show the project title if available)
        /// </summary>
        public bool ShowProjectTitle { get; set; } = true;

        /// <summary>
        /// Gets or sets whether the close button should be shown in the document tab header
        /// </summary>
        [ObservableProperty]
        private bool showCloseButton = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentViewModel"/> class.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="name">The name of the document.</param>
        /// <param name="iconKey">The icon key for the document.</param>
        public DocumentViewModel(IProject project, string name, string iconKey) : base (name, iconKey)
        {
            // The project argument is stored as given; Title and ViewTitleWithProject still treat
            // a null project as having no title.
            Project = project;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentViewModel"/> class with content.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="name">The name of the document.</param>
        /// <param name="iconKey">The icon key for the document.</param>
        public DocumentViewModel(IProject project, string name, string iconKey, object contentViewModel) : this(project, name, iconKey)
        {
            // Set the content to the view model so we retain its state because if we Load the view model again the DataContext 
            // will be set to a new view model
            ContentViewModel = contentViewModel;
        }

        /// <summary> Invokes the close action for this document </summary>
        [RelayCommand]
        private void Close()
        {
            // When no CloseAction is set, the close command does nothing.
            CloseAction?.Invoke(this);
        }

        /// <summary>
        /// Gets or sets the action to invoke when the document is closed.
        /// </summary>
        public Action<IDocumentViewModel>? CloseAction { get; set; } = null;

        /// <summary>
        /// Gets the project associated with the document.
        /// </summary>
        public IProject Project { get; }

        /// <summary>
        /// Gets the title of the document, which includes the project title if the Project is not null
        /// </summary>
        public override string Title
        {
            get
            {
                // ShowProjectTitle raises no change notification, so changing it after binding
                // does not refresh Title.
                if (!ShowProjectTitle)
                {
                    return Name;
                }
                return ViewTitleWithProject(Project, Name);
            }
        }

        /// <summary> Get the title of the view for a view model that represents a view that occupies a single tab; if the view model does not have a 
        /// Project or its title is empty, just use the tool window title... </summary>

        public static string ViewTitleWithProject(IProject proj, string viewModelName)
        {
            // A null project or an empty project title falls back to the bare name; for example, a
            // project titled "Bridge" and the name "Grid" give "Bridge - Grid".
            if (!string.IsNullOrEmpty(proj?.Title))
            {
                return (string.Format("{0} - {1}", proj.Title, viewModelName));
            }
            return (viewModelName);
        }
    }
}

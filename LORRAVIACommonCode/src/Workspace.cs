/*
 * Base view model for the application shell. It owns the open document views, left pane items,
 * header items, ribbon and search bar, and tracks which document view and project are active. The
 * active project follows the active document view: setting ActiveDocumentView flips the IsActive
 * flags, remembers the prior view, raises ActiveDocumentViewChanged, then sets ActiveProject from
 * the new view. The constructor wires DocumentViews.OnDocumentClosing so that closing the active
 * document picks a replacement, either the previously active view or the first one left.
 * Subclasses supply the operation manager, app name, new projects, command lists and the help
 * command used by the search bar.
 */
using LORRAVIA.CommonCode.Ribbons;
using LORRAVIA.CommonCode.SearchBar;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// The application's workspace, containing opened documents (DocumentViews), left-hand pane items (LeftPaneItems),
    /// application-wide UI elements (HeaderItems, ribbonViewModel), and processing logic (dialogLauncher, commandManager).
    /// </summary>
    public abstract class Workspace : CommunityToolkit.Mvvm.ComponentModel.ObservableObject, IActiveOpViewRetriever, IRaiseProjectChanged, IRaiseDocumentViewChanged
    {
        protected ILongActionHandler longActionHandler;

        public IDialogLauncher dialogLauncher { get; set; }

        /// <summary>
        /// Invoked after ActiveProject changes, with the new value, which can be null.
        /// </summary>
        public EventHandler<IProject> ActiveProjectChanged { get; set; }

        private IProject activeProject_;
        public IProject ActiveProject
        {
            get => activeProject_;
            set
            {
                if (value != activeProject_)
                {
                    activeProject_ = value;
                    OnPropertyChanged(nameof(ActiveProject));
                    ActiveProjectChanged?.Invoke(this, value);
                    // An empty property name tells listeners that every property may have changed,
                    // so values that depend on the project, such as DocTitle, are read again.
                    OnPropertyChanged(string.Empty);
                }
            }
        }
        public ObservableCollection<IPaneViewViewModel> LeftPaneItems { get; } = new ObservableCollection<IPaneViewViewModel>();

        public DocumentViewCollection DocumentViews { get; } = new DocumentViewCollection();
        public abstract IOperationManager OperationManager { get; }
        public abstract string AppString { get; }

        public Func<IProject, IList<IDocumentViewModel>> AddNewDocumentViews { get; set; }

        public EventHandler<IDocumentViewModel> ActiveDocumentViewChanged { get; set; }

        private IDocumentViewModel activeDocumentView;
        /// <summary>
        /// Set only to a view that is still in DocumentViews when it loses active status, and
        /// cleared when that view closes.
        /// </summary>
        private IDocumentViewModel previousActiveDocumentView;

        public IDocumentViewModel ActiveDocumentView
        {
            get => activeDocumentView;
            set
            {
                if (activeDocumentView != value)
                {
                    if (activeDocumentView != null)
                    {
                        activeDocumentView.IsActive = false;

                        // A view replaced because it was closed has already left DocumentViews, so
                        // it is not remembered.
                        if (DocumentViews.Contains(activeDocumentView))
                        {
                            previousActiveDocumentView = activeDocumentView;
                        }
                    }

                    activeDocumentView = value;

                    if (activeDocumentView != null)
                    {
                        activeDocumentView.IsActive = true;
                    }

                    // The event fires before OnActiveDocumentViewChanged updates ActiveProject, so
                    // its handlers still see the old project.
                    ActiveDocumentViewChanged?.Invoke(this, value);
                    OnActiveDocumentViewChanged();
                }
            }
        }

        protected virtual void OnActiveDocumentViewChanged()
        {
            // The ActiveProject is determined by the ActiveDocumentView, which is determined by the
            //  Active UI tab being changed, AND by the old document being closed. Setting active project here
            //  will prevent a dangling ActiveProject when all documents are closed.
            if (activeDocumentView != null)
            {
                this.ActiveProject = activeDocumentView.Project;
            }
            else
            {
                this.ActiveProject = null;
            }

            OnPropertyChanged(nameof(ActiveDocumentView));
            OnPropertyChanged(nameof(DocTitle));
        }

        public string DocTitle
        {
            get
            {
                // With no active project the title is just AppString.
                if (ActiveProject == null)
                {
                    return $"{AppString}";
                }

                var title = ActiveProject.Title;
                // Only projects that implement IUndoRedoContainer can show the unsaved marker;
                // e.g. AppString "App" and a modified project titled "Plan" give "App - Plan *".
                if (ActiveProject is IUndoRedoContainer undoable && undoable.IsModified)
                {
                    title += " *";
                }
                return $"{AppString} - {title}";
            }
        }

        // NOTE: since all Projects are removed upon closing/failing to validate, too complicated to try and select one that had Lost focus but is still open
        //  Instead, simply try for the previously active view (if it wasn't just closed), otherwise take first fo the current set (or none)
        private void OnDocumentViewClosing(IDocumentViewModel closedView)
        {
            // Cleared first so the fallback below cannot pick the view being closed.
            if (previousActiveDocumentView == closedView)
            {
                previousActiveDocumentView = null;
            }
            if (ActiveDocumentView == closedView)
            {
                // DocumentViews has already removed closedView when this runs, so FirstOrDefault
                // gives another view or null, and null in turn clears ActiveProject.
                ActiveDocumentView = (previousActiveDocumentView != null && DocumentViews.Contains(previousActiveDocumentView))
                                     ? previousActiveDocumentView
                                     : DocumentViews.FirstOrDefault();
            }
        }

        public Workspace(IDialogLauncher dialogLauncher, ILongActionHandler longActionHandler = null) {
            this.dialogLauncher = dialogLauncher;
            this.longActionHandler = longActionHandler;
            // With this hook, closes through CloseProject or a view's own close action also
            // reselect the active view.
            DocumentViews.OnDocumentClosing = OnDocumentViewClosing;
        }

        protected abstract IProject CreateNewProject();

        public RibbonViewModel ribbonViewModel { get; protected set; } = new RibbonViewModel();
        public CommandManager commandManager { get; set; }
        public ObservableCollection<BaseHeaderItemModel> HeaderItems { get; private set; } = new ObservableCollection<BaseHeaderItemModel>();
        public SearchBarViewModel searchBarVM { get; set; }

        public void SearchBarFocus()
        {
            // Only the first search bar header item gets focus; if InitializeSearchBar never ran,
            // nothing happens.
            var searchBar = HeaderItems.Where(x => x is SearchBarItemModel).FirstOrDefault() as SearchBarItemModel;
            if (searchBar != null)
            {
                searchBar.isFocused = true;
            }
        }

        public abstract void CreateCommandLists(CommandManager commandManager);
        protected abstract IUICommandModel GetHelpCommand();

        protected void InitializeSearchBar(IList<ISearchableUICommand> allItems)
        {
            // Each call makes a new search view model and appends another header item.
            searchBarVM = new SearchBarViewModel(allItems, GetHelpCommand());

            var searchBarItem = new SearchBarItemModel(searchBarVM);
            searchBarItem.IsVisible = true;

            HeaderItems.Add(searchBarItem);
        }

    }
}

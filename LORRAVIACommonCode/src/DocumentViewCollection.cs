/*
 * Keeps an ordered list of open document view models alongside a per-project index of the same
 * views, and raises collection-changed events so bound UI can follow additions and removals.
 * Adding a view files it under its project when one is given and appends it to the flat list. It
 * also hooks the view's close action back to CloseDocumentView, so a view that closes itself takes
 * the same removal path. CloseDocumentView removes the view from both structures, disposes it if
 * it is disposable, then calls OnDocumentClosing. While suppression is on, single Add and Remove
 * events are skipped, and EndSuppression raises one Reset instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace LORRAVIA.CommonCode
{
    public class DocumentViewCollection : INotifyCollectionChanged, IReadOnlyList<IDocumentViewModel>
    {
        /// <summary>
        /// Maps each project to the views added under it; a view added with a null project appears
        /// only in DocumentViews.
        /// </summary>
        private readonly Dictionary<IProject, IList<IDocumentViewModel>> projectViewsLookup = new Dictionary<IProject, IList<IDocumentViewModel>>();
        /// <summary>
        /// Flat list in insertion order; its indexes are the ones reported in Add and Remove events
        /// and served by the indexer.
        /// </summary>
        private readonly List<IDocumentViewModel> DocumentViews = new List<IDocumentViewModel>();

        public IEnumerable<IProject> GetCurrentProjects()
        {
            return projectViewsLookup.Keys;
        }

        public IEnumerable<IDocumentViewModel> GetViewsForProject(IProject proj)
        {
            // An unknown project gives an empty sequence; a known one gives the live list, which
            // later adds and closes change.
            if (!projectViewsLookup.TryGetValue(proj, out IList<IDocumentViewModel> viewModels))
            {
                return Enumerable.Empty<IDocumentViewModel>();
            }

            return viewModels;
        }

        public int Count => DocumentViews.Count;

        public IDocumentViewModel this[int index] => DocumentViews[index];

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Invoked at the end of CloseDocumentView, after the view has been removed and disposed,
        /// so handlers see the collection without it.
        /// </summary>
        public Action<IDocumentViewModel> OnDocumentClosing { get; set; }

        public IEnumerator<IDocumentViewModel> GetEnumerator()
        {
            return DocumentViews.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// When true, Add and Remove notifications are withheld. Nothing counts nesting, so one
        /// EndSuppression ends any number of StartSuppressedViewAction calls.
        /// </summary>
        private bool isSuppressed = false;

        public void StartSuppressedViewAction()
        {
            isSuppressed = true;
        }

        public void EndSuppression()
        {
            isSuppressed = false;

            // A Reset is raised because the withheld changes were never reported one by one, so
            // listeners must reread the whole list.
            var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
            CollectionChanged?.Invoke(this, args);
        }

        public void AddProjectView(IProject project, IDocumentViewModel documentViewModel)
        {
            if (project != null && !projectViewsLookup.ContainsKey(project))
            {
                projectViewsLookup.Add(project, new List<IDocumentViewModel>());
            }

            if (project != null)
            {
                projectViewsLookup[project].Add(documentViewModel);
            }

            DocumentViews.Add(documentViewModel);

            // With this subscription in place, a view that invokes its own CloseAction is removed
            // through CloseDocumentView.
            documentViewModel.CloseAction += CloseDocumentView;

            if (!isSuppressed)
            {
                // The new item sits at the end, so its index is Count - 1; e.g. adding to a list
                // of 3 views makes Count 4 and reports index 3.
                var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, documentViewModel, DocumentViews.Count - 1);
                CollectionChanged?.Invoke(this, args);
            }
        }

        public void CloseDocumentView(IDocumentViewModel documentViewModel)
        {
            // The lookup uses the view's own Project; if that project has no entry, this step is
            // skipped.
            if (documentViewModel.Project != null && projectViewsLookup.TryGetValue(documentViewModel.Project, out IList<IDocumentViewModel> docViewModels))
            {
                docViewModels.Remove(documentViewModel);
            }

            // The index is taken before removal because the Remove event must report the position
            // the item held.
            var docModelIdx = DocumentViews.IndexOf(documentViewModel);

            if (docModelIdx >= 0)
            {
                DocumentViews.RemoveAt(docModelIdx);

                if (!isSuppressed)
                {
                    var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, documentViewModel, docModelIdx);
                    CollectionChanged?.Invoke(this, args);
                }
            }

            // Disposal runs even when the view was not found in the flat list.
            if (documentViewModel is IDisposable disposeableModel)
            {
                disposeableModel.Dispose();
            }

            OnDocumentClosing?.Invoke(documentViewModel);
        }

        public void CloseProject(IProject project)
        {
            if (projectViewsLookup.TryGetValue(project, out IList<IDocumentViewModel> viewModels))
            {
                // Iterates a copy because CloseDocumentView can remove each view from this same
                // list while the loop runs.
                foreach (var view in viewModels.ToArray())
                {
                    CloseDocumentView(view);
                }

                // The project key is dropped only after all its views have been closed.
                projectViewsLookup.Remove(project);
            }
        }
    }
}

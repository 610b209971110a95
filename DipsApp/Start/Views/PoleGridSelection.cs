using System.Collections;
using System.Collections.Specialized;
using System.Dynamic;
using DipsComputeFlow.Data;
using DipsProject;
using LORRAVIA.CommonCode;

namespace DipsApp.Views;

/// <summary>
/// Joins the pole data grid's row selection to the other views of its project through their
/// processed data's grid selection callbacks (a 2D stereonet's PoleSelectionCoordinator, a
/// rock-mass view model): the poles of the rows selected in the grid go to each one's
/// GridSelectionChangedCallback, and the poles one asks for through RequestGridSelectionCallback
/// become the grid's selection. Each document has processed data of its own, the grid's too, so
/// the grid joins those of the project's other documents as they open and close, until its own
/// document is closed.
/// </summary>
public class PoleGridSelection
{
   private readonly DipsDocumentViewModel document;
   private readonly DocumentViewCollection documents;
   private readonly Action show;
   private readonly Action<IReadOnlyList<PoleWithExtraData>> request;
   private List<ProcessedDataVM> joined = new();

   /// <param name="show">Shows <see cref="SelectedRows"/> as the grid's selection.</param>
   public PoleGridSelection(DipsDocumentViewModel document, DocumentViewCollection documents, Action show)
   {
      this.document = document;
      this.documents = documents;
      this.show = show;
      request = OnRequest;
      documents.CollectionChanged += OnDocumentsChanged;
      OnDocumentsChanged(documents, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
   }

   /// <summary>The poles selected in the grid, by the user or at a view's request.</summary>
   public IReadOnlyList<PoleWithExtraData> SelectedPoles { get; private set; } = [];

   /// <summary>The grid's rows of the selected poles; a pole computed again since has none.</summary>
   public IEnumerable<ExpandoObject> SelectedRows => SelectedPoles.Select(document.processedDataVM.GetGridRowFromPole).OfType<ExpandoObject>();

   /// <summary>The user selected these rows in the grid.</summary>
   public void Report(IEnumerable rows)
   {
      SelectedPoles = rows.OfType<ExpandoObject>().Select(document.processedDataVM.GetPoleFromGridRow).OfType<PoleWithExtraData>().ToList();
      foreach (var data in joined)
         data.GridSelectionChangedCallback?.Invoke(SelectedPoles);
   }

   private void OnRequest(IReadOnlyList<PoleWithExtraData> poles)
   {
      SelectedPoles = poles;
      show();
   }

   private void OnDocumentsChanged(object? sender, NotifyCollectionChangedEventArgs e)
   {
      foreach (var data in joined.Where(d => d.RequestGridSelectionCallback == request))
         data.RequestGridSelectionCallback = null;
      bool open = documents.Contains(document);
      joined = !open ? new() : documents.GetViewsForProject(document.Project).OfType<DipsDocumentViewModel>()
         .Select(d => d.processedDataVM).Where(d => d != document.processedDataVM).Distinct().ToList();
      foreach (var data in joined)
         data.RequestGridSelectionCallback = request;
      if (!open)
         documents.CollectionChanged -= OnDocumentsChanged;
   }
}

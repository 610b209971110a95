using System.Windows;
using DipsApp.Views;
using DipsProject;
using DipsProject.ViewModels;
using DipsWorkspaceContext;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode_WPF;

namespace DipsApp;

/// <summary>
/// Joins the view models to the views that draw them: the document views' content view models to
/// their document views (typed templates in the application's resources, which the main
/// window's documents and panes look up), and every dialog view model of the program's
/// assemblies to the plain form view through DialogService.RegisterView, so that every dialog
/// the commands open finds its view.
/// </summary>
public static class ViewRegistration
{
   public static void Register(DialogService dialogService, ResourceDictionary resources)
   {
      AddTemplate(resources, typeof(DipsStereonet2DUCViewModel), typeof(Stereonet2DDocumentView));
      AddTemplate(resources, typeof(DipsStereonet3DUCViewModel), typeof(Stereonet3DDocumentView));
      AddTemplate(resources, typeof(DipsRosetteUCViewModel), typeof(RosetteDocumentView));
      AddTemplate(resources, typeof(DipsChartViewModel), typeof(ChartDocumentView));
      AddTemplate(resources, typeof(RockMassUCViewModel), typeof(RockMassDocumentView));
      AddTemplate(resources, typeof(ProcessedDataGridViewModel), typeof(PoleDataGridView));

      var registerView = typeof(DialogService).GetMethods()
         .Single(m => m.Name == nameof(DialogService.RegisterView) && m.GetParameters().Length == 0);
      foreach (var dialogType in DialogViewModelTypes())
         registerView.MakeGenericMethod(dialogType, typeof(PlainFormView)).Invoke(dialogService, null);
   }

   /// <summary>
   /// The concrete dialog view models of the program's assemblies that a template can name
   /// (public, not nested, not generic).
   /// </summary>
   public static IEnumerable<Type> DialogViewModelTypes() =>
      new[] { typeof(Project).Assembly, typeof(DipsWorkspace).Assembly, typeof(DialogViewModelBase).Assembly }
         .Distinct()
         .SelectMany(a => a.GetExportedTypes())
         .Where(t => typeof(DialogViewModelBase).IsAssignableFrom(t) && !t.IsAbstract && !t.IsNested && !t.ContainsGenericParameters);

   private static void AddTemplate(ResourceDictionary resources, Type viewModelType, Type viewType)
   {
      var template = DialogService.CreateTemplate(viewModelType, viewType);
      resources[template.DataTemplateKey] = template;
   }
}

using System.Windows.Controls;
using DipsProject;
using DipsProject.ViewModels;

namespace DipsApp.Views;

/// <summary>
/// The rock-mass document: hosts the view model's viewport (a DipsViewport over LDViewport's
/// ViewportControl). The view makes the viewport when the view model has none and hands it over,
/// so the view model draws its scene when the viewport is ready; the viewport is started once
/// the view is loaded and paused while it is unloaded.
/// </summary>
public class RockMassDocumentView : UserControl
{
   private DipsViewport? viewport;

   public RockMassDocumentView()
   {
      DataContextChanged += (_, e) =>
      {
         if (e.NewValue is not RockMassUCViewModel vm)
            return;
         viewport = vm.Viewport ?? new DipsViewport();
         Content = viewport.Content;
         if (vm.Viewport != viewport)
            vm.Viewport = viewport;
      };
      Loaded += (_, _) =>
      {
         viewport?.Start();
         viewport?.Resume();
      };
      Unloaded += (_, _) => viewport?.Pause();
   }
}

using System.IO;
using System.Windows.Controls;
using DipsProject;
using DipsProject.ViewModels;
using LDViewport;

namespace DipsApp.Views;

/// <summary>
/// The rock-mass document: hosts the view model's viewport (a DipsViewport over LDViewport's
/// ViewportControl). The view makes the viewport when the view model has none and hands it over,
/// so the view model draws its scene when the viewport is ready; the viewport is started once
/// the view is loaded and paused while it is unloaded.
/// On each render the view draws, through the viewport's Drawer and its camera, what
/// RockMassDrawing draws: the view model's scene (the pole planes and the DFNs' fracture models),
/// the DFN wizard's preview models and region boxes, and the axes as the display options ask. The
/// view model's image is that drawing made off-screen at the viewport's size. The camera first
/// looks at the middle of the pole planes from above to the south-west; the right mouse button
/// orbits, the middle button pans and the wheel zooms.
/// </summary>
public class RockMassDocumentView : UserControl
{
   private DipsViewport? viewport;
   private RockMassUCViewModel? vm;
   private readonly Camera camera = Camera.Create();
   private bool framed;

   public RockMassDocumentView()
   {
      DataContextChanged += (_, e) =>
      {
         // The view draws the scene of its data context only, once on each render.
         if (viewport != null)
            viewport.Render -= Draw;
         if (vm != null)
            vm.ViewWriteToStreamOrNull = null;
         vm = e.NewValue as RockMassUCViewModel;
         if (vm == null)
            return;
         viewport = vm.Viewport ?? new DipsViewport();
         viewport.Render += Draw;
         Content = viewport.Content;
         if (vm.Viewport != viewport)
            vm.Viewport = viewport;
         vm.ViewWriteToStreamOrNull = WriteImage;
      };
      Loaded += (_, _) =>
      {
         viewport?.Start();
         viewport?.Resume();
      };
      Unloaded += (_, _) => viewport?.Pause();
   }

   private void Draw(Drawer drawer, float deltaTime)
   {
      if (vm == null || viewport == null)
         return;
      if (!framed)
         framed = Frame(vm.GetPolePlanes());
      Camera.MovementUpdate(drawer.InputManager, camera);
      RockMassDrawing.Draw(vm, viewport, drawer, camera);
   }

   /// <summary>
   /// The view drawn off-screen at the viewport's size, in the viewport's GL context; nothing
   /// before the viewport has started.
   /// </summary>
   private bool WriteImage(Stream stream)
   {
      if (vm == null || viewport?.Drawer is not { } drawer || viewport.Content is not ViewportControl control)
         return false;
      control.MakeCurrent();
      return RockMassDrawing.WriteImage(vm, viewport, drawer, camera, stream, Math.Max(1, viewport.Width), Math.Max(1, viewport.Height));
   }

   /// <summary>Aims the camera at the middle of the planes, from far enough to see them all; false while there are none.</summary>
   private bool Frame(List<RockMassUCViewModel.PolePlane> planes)
   {
      if (planes.Count == 0)
         return false;
      var min = planes[0].Location;
      var max = min;
      foreach (var plane in planes)
      {
         min = Vector3.Min(min, plane.Location);
         max = Vector3.Max(max, plane.Location);
      }
      double size = Math.Max((max - min).Length(), planes.Max(p => p.Persistence));
      camera.Target = ((min + max) * 0.5f).AsD();
      camera.Position = camera.Target + new Vector3d(-1, -1, 1).Normalized() * (2 * size);
      return true;
   }
}

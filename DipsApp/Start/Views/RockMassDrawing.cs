using System.Drawing;
using System.IO;
using DipsProject;
using DipsProject.ViewModels;
using LDViewport;
using SkiaSharp;

namespace DipsApp.Views;

/// <summary>
/// What the rock-mass document draws, without WPF: through a viewport's Drawer and camera, the
/// view model's scene (the pole planes and the DFNs' fracture models), the viewport's DFN wizard
/// previews and region boxes and, as the display options ask, the axes; and the same drawn
/// off-screen to an image, as the export-image and copy commands ask for it.
/// </summary>
public static class RockMassDrawing
{
   /// <summary>
   /// The scene in the display options' background. The axes run from the camera's target along
   /// east (red), north (green) and up (blue), a fifth of the camera's distance long. Without a
   /// viewport (none is shown) the DFN models, previews and boxes are left out.
   /// </summary>
   public static void Draw(RockMassUCViewModel vm, DipsViewport? viewport, Drawer drawer, Camera camera)
   {
      drawer.ClearBackground(vm.RockMassDisplayOptions.BackgroundColor);
      drawer.Begin3D(camera);
      vm.DrawScene(drawer, (model, color) => viewport?.DrawDfnModel(drawer, camera, model, color));
      viewport?.DrawPreviewModels(drawer, camera);
      viewport?.DrawPreviewBoxes(drawer, Color.Black);
      if (vm.RockMassDisplayOptions.ShowAxes)
      {
         var origin = camera.Target.AsF();
         float length = (float)(camera.Position - camera.Target).Length() / 5;
         drawer.DrawLine3D(origin, origin + Vector3.Right * length, Color.Red, 2);
         drawer.DrawLine3D(origin, origin + Vector3.Forward * length, Color.Green, 2);
         drawer.DrawLine3D(origin, origin + Vector3.Up * length, Color.Blue, 2);
      }
      drawer.End3D();
   }

   /// <summary>
   /// Draws the view as Draw does into an off-screen target of the given size and writes what the
   /// target holds to the stream as a PNG image (top row first; GL's rows start at the bottom). A
   /// drawer without GL reads no pixels, which are written as clear ones.
   /// </summary>
   public static bool WriteImage(RockMassUCViewModel vm, DipsViewport? viewport, Drawer drawer, Camera camera, Stream stream, int width, int height)
   {
      var target = drawer.LoadRenderTexture(width, height);
      drawer.BeginTextureMode(target);
      Draw(vm, viewport, drawer, camera);
      drawer.EndTextureMode();
      var pixels = drawer.LoadImageFromTexture(target.Texture).Data ?? new byte[width * height * 4];
      drawer.UnloadRenderTexture(target);

      using var image = new SKBitmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul));
      var rows = image.GetPixelSpan();
      for (int y = 0; y < height; y++)
         pixels.AsSpan((height - 1 - y) * width * 4, width * 4).CopyTo(rows.Slice(y * image.RowBytes, width * 4));
      using var data = image.Encode(SKEncodedImageFormat.Png, 100);
      if (data == null)
         return false;
      data.SaveTo(stream);
      return true;
   }
}

using System.Windows.Controls;

namespace DipsApp.Views;

/// <summary>
/// The 3D stereonet document: hosts Stereonet3D (its OpenGL control), given the view model as
/// its data context; the control's GL resources are released when the view is unloaded.
/// </summary>
public class Stereonet3DDocumentView : UserControl
{
   public Stereonet3DDocumentView()
   {
      var stereonet = new Stereonet3D.Stereonet3D();
      Content = stereonet;
      Unloaded += (_, _) => stereonet.Cleanup();
   }
}

/*
 * Presents 3D stereonet display options as a dialog. It sets the 3D stereonet icon, wraps the
 * model and the default callbacks in a Stereonet3DDisplayOptionsVM, and exposes that as the view
 * model and its model as Model.
 */
namespace DipsProject;

using DipsAPI;
using LORRAVIA.CommonCode;

public class Stereonet3DDisplayOptionsDialogVM : DialogViewModelBase
{
    private readonly Stereonet3DDisplayOptionsVM modelVM;
    public override string DefaultTitle => "Stereonet 3D";

    public Stereonet3DDisplayOptionsDialogVM(Stereonet3DDisplayOptions model, Func<Stereonet3DDisplayOptions> restoreDefault, Action<Stereonet3DDisplayOptions> saveDefault)
    {
        IconName = DipsIconLibraryMap.Preset3DStereonet.Name;
        modelVM = new Stereonet3DDisplayOptionsVM(model, restoreDefault, saveDefault);
    }

    public override object ViewModel => modelVM;

    public Stereonet3DDisplayOptions Model => modelVM.GetModel();
}

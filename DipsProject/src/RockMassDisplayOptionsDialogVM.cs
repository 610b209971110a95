/*
 * Presents rock mass display options as a dialog. It sets the rock mass icon, wraps the model and
 * the default callbacks in a RockMassDisplayOptionsVM, exposes that as the view model, and returns
 * its model as Model.
 */
namespace DipsProject;

using DipsAPI;
using LORRAVIA.CommonCode;

public class RockMassDisplayOptionsDialogVM : DialogViewModelBase
{
    private readonly RockMassDisplayOptionsVM modelVM;
    public override string DefaultTitle => "Rock Mass";

    public RockMassDisplayOptionsDialogVM(RockMassDisplayOptions model, Func<RockMassDisplayOptions> restoreDefault, Action<RockMassDisplayOptions> saveDefault)
    {
        IconName = DipsIconLibraryMap.RockMass.Name;
        modelVM = new RockMassDisplayOptionsVM(model, restoreDefault, saveDefault);
    }

    public override object ViewModel => modelVM;

    public RockMassDisplayOptions Model => modelVM.GetModel();
}

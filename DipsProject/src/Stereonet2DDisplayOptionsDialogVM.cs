/*
 * Presents 2D stereonet display options as a dialog around a Stereonet2DDisplayOptionsVM. It
 * exposes that as the view model and its rebuilt model as Model.
 */
namespace DipsProject;

using DipsAPI;
using LORRAVIA.CommonCode;
using FluentValidation.Results;
using System.Collections.Generic;

public class Stereonet2DDisplayOptionsDialogVM : DialogViewModelBase
{
    private readonly Stereonet2DDisplayOptionsVM modelVM;
    public override string DefaultTitle => "Stereonet 2D";

    public Stereonet2DDisplayOptionsDialogVM(Stereonet2DDisplayOptions model, Func<Stereonet2DDisplayOptions> restoreDefault, Action<Stereonet2DDisplayOptions> saveDefault)
    {
        IconName = DipsIconLibraryMap.PresetPole.Name;
        modelVM = new Stereonet2DDisplayOptionsVM(model, restoreDefault, saveDefault);
    }

    public override object ViewModel => modelVM;

    public Stereonet2DDisplayOptions Model => modelVM.GetModel();

    /// <summary>
    /// Lazily yields one result, so the shared 2D options validator runs on a fresh GetModel
    /// snapshot only when the sequence is enumerated.
    /// </summary>
    public IEnumerable<ValidationResult> Validate()
    {
        yield return Validators.Stereonet2DDisplayOptionsValidator.Instance.Validate(modelVM.GetModel());
    }
}

/*
 * Exposes the background colour and axes toggle of a rock mass options object as observable
 * properties that write straight into that object. Reloading and storing defaults go through two
 * callbacks that the caller supplies.
 */
namespace DipsProject;

using DipsAPI;
using LORRAVIA.CommonCode;
using CommunityToolkit.Mvvm.ComponentModel;

public class RockMassDisplayOptionsVM : ObservableObject, IHaveDefaults
{
    protected readonly RockMassDisplayOptions editCopy;
    protected readonly Func<RockMassDisplayOptions> restoreDefault;
    protected readonly Action<RockMassDisplayOptions> saveDefault;

    public RockMassDisplayOptionsVM(RockMassDisplayOptions model,Func<RockMassDisplayOptions> restoreDefault, Action<RockMassDisplayOptions> saveDefault)
    {
        // Keeps the given object itself, so every edit changes the caller's instance and GetModel
        // returns that same reference.
        this.editCopy = model;
        this.restoreDefault = restoreDefault;
        this.saveDefault = saveDefault;
    }

    public RockMassDisplayOptions GetModel() => editCopy;

    public System.Drawing.Color BackgroundColor {
        get => editCopy.BackgroundColor;
        set => SetProperty(editCopy.BackgroundColor, value, editCopy, (m, v) => m.BackgroundColor = v);
    }

    public bool ShowAxes {
        get => editCopy.ShowAxes;
        set => SetProperty(editCopy.ShowAxes, value, editCopy, (m, v) => m.ShowAxes = v);
    }

    /// <summary>
    /// Each value goes through its setter, so bindings are notified of every value that differs
    /// from the default.
    /// </summary>
    public void restore_defaults()
    {
        var _default = restoreDefault.Invoke();

        BackgroundColor = _default.BackgroundColor;
        ShowAxes = _default.ShowAxes;
    }
    public void set_current_defaults()
    {
        saveDefault.Invoke(GetModel());
    }
}

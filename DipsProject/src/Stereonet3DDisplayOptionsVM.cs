/*
 * Exposes the 3D stereonet background colour and three toggles as observable properties that write
 * directly into the options object passed in. Restoring and saving defaults are delegated to
 * callbacks from the caller. Unlike the 2D version, it runs no validation and has no child view
 * models.
 */
namespace DipsProject;

using DipsAPI;
using LORRAVIA.CommonCode;
using CommunityToolkit.Mvvm.ComponentModel;

public class Stereonet3DDisplayOptionsVM : ObservableObject, IHaveDefaults
{
    protected readonly Stereonet3DDisplayOptions editCopy;
    protected readonly Func<Stereonet3DDisplayOptions> restoreDefault;
    protected readonly Action<Stereonet3DDisplayOptions> saveDefault;

    public Stereonet3DDisplayOptionsVM(Stereonet3DDisplayOptions model, Func<Stereonet3DDisplayOptions> restoreDefault, Action<Stereonet3DDisplayOptions> saveDefault)
    {
        // Holds the caller's object itself; GetModel returns this same reference.
        this.editCopy = model;
        this.restoreDefault = restoreDefault;
        this.saveDefault = saveDefault;
    }

    public Stereonet3DDisplayOptions GetModel() => editCopy;

    public System.Drawing.Color BackgroundColor {
        get => editCopy.BackgroundColor;
        set => SetProperty(editCopy.BackgroundColor, value, editCopy, (m, v) => m.BackgroundColor = v);
    }

    public bool ShowCenterCross {
        get => editCopy.ShowCenterCross;
        set => SetProperty(editCopy.ShowCenterCross, value, editCopy, (m, v) => m.ShowCenterCross = v);
    }
    public bool ShowAxes {
        get => editCopy.ShowAxes;
        set => SetProperty(editCopy.ShowAxes, value, editCopy, (m, v) => m.ShowAxes = v);
    }
    public bool ShowDirectionalArrows {
        get => editCopy.ShowDirectionalArrows;
        set => SetProperty(editCopy.ShowDirectionalArrows, value, editCopy, (m, v) => m.ShowDirectionalArrows = v);
    }

    /// <summary>
    /// Assigning through the setters means bindings are notified only for values that differ from
    /// the defaults.
    /// </summary>
    public void restore_defaults()
    {
        var _default = restoreDefault.Invoke();

        BackgroundColor = _default.BackgroundColor;
        ShowAxes = _default.ShowAxes;
        ShowCenterCross = _default.ShowCenterCross;
        ShowDirectionalArrows = _default.ShowDirectionalArrows;
    }
    /// <summary>
    /// Passes the live edited instance to the save callback, not a snapshot.
    /// </summary>
    public void set_current_defaults()
    {
        saveDefault.Invoke(GetModel());
    }
}

using System;
using LORRAVIA.CommonCode;

namespace DipsProject;

/// <summary>
/// A dialog page whose properties edit the model directly. Restoring the defaults replaces the
/// model with the given defaults; saving hands the current model to the save action.
/// </summary>
public abstract class SimpleModelEditorVM<T> : DialogViewModelBase, IHaveDefaults
{
    protected T model;
    private readonly Func<T> restoreDefault;
    private readonly Action<T> saveDefault;

    protected SimpleModelEditorVM(T model, Func<T> restoreDefault, Action<T> saveDefault)
    {
        this.model = model;
        this.restoreDefault = restoreDefault;
        this.saveDefault = saveDefault;
    }

    public T Model => model;

    public void restore_defaults()
    {
        model = restoreDefault();
        // An empty name tells bindings that every property changed.
        OnPropertyChanged(string.Empty);
    }

    public void set_current_defaults() => saveDefault(model);
}

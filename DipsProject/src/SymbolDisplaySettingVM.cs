/*
 * Exposes a symbol display setting's style, border colour, fill toggle, fill colour and scale as
 * observable properties over the base class's editCopy. Validation uses the shared symbol setting
 * validator passed to the base.
 */
namespace DipsProject;

using DipsAPI;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;

public class SymbolDisplaySettingVM : ValidateableVMBase<SymbolDisplaySetting>
{
    public SymbolDisplaySettingVM(SymbolDisplaySetting model) : base(model, Validators.SymbolDisplaySettingValidator.Instance)
    {
    }

    public SymbolStyleVM symbolStyle
    {
        get { return EnumViewModel<eSymbolStyle, SymbolStyleVM>.FromEnumValue(editCopy.SymbolStyle); }
        set
        { 
            // A null selection is ignored, and the stored style is kept.
            if(value != null)
                SetProperty(editCopy.SymbolStyle, value.enumValue, editCopy, (m, v) => m.SymbolStyle = v);
        }
    }
    public System.Drawing.Color borderColor
    {
        get { return  editCopy.BorderColor; }
        set { SetProperty(editCopy.BorderColor, value, editCopy, (m, v) => m.BorderColor = v); }
    }

    public bool isFill
    {
        get { return editCopy.IsFill; }
        set { SetProperty(editCopy.IsFill, value, editCopy, (m, v) => m.IsFill = v); }
    }

    public System.Drawing.Color fillColor
    {
        get { return editCopy.FillColor; }
        set { SetProperty(editCopy.FillColor, value, editCopy, (m, v) => m.FillColor = v); }
    }

    /// <summary>
    /// The attribute names the model's SymbolScale member, whose name differs in case from this
    /// property's name.
    /// </summary>
    [UseModelValidationRules(nameof(SymbolDisplaySetting.SymbolScale))]
    public double symbolScale
    {
        get { return editCopy.SymbolScale; }
        set { SetProperty(editCopy.SymbolScale, value, editCopy, (m, v) => m.SymbolScale = v); }
    }
}

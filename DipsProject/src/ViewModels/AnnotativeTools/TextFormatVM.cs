/*
 * Wraps a TextFormat for editing: each property reads from and writes to the base class's
 * editCopy, with SetProperty raising change notice only when the value differs. The base is given
 * TextFormatValidator, and the FontName and FontSize properties carry attributes naming the model
 * properties whose rules apply. A nested enum view model supplies the fixed horizontal alignment
 * choices for a picker.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;
using System.Drawing;

namespace DipsProject.ViewModels.AnnotativeTools;

public class TextFormatVM : ValidateableVMBase<TextFormat>
{
    public TextFormatVM(TextFormat model) : base(model, Validators.TextFormatValidator.Instance)
    {
    }

    public TextHorizontalAlignmentVM SelectedTextHorizontalAlignment
    {
        // Only the enum is stored; the getter looks up the matching option from it on each read,
        // and the setter writes back the chosen option's enumValue.
        get => TextHorizontalAlignmentVM.FromEnumValue(editCopy.TextHorizontalAlignment);
        set => SetProperty(editCopy.TextHorizontalAlignment, value.enumValue, editCopy, (m, v) => m.TextHorizontalAlignment = v);
    }

    public IEnumerable<TextHorizontalAlignmentVM> TextHorizontalAlignments => TextHorizontalAlignmentVM.AllOptions;

    public Color TextColor
    {
        get => editCopy.TextColor;
        set => SetProperty(editCopy.TextColor, value, editCopy, (m, v) => m.TextColor = v);
    }

    /// <summary>
    /// TextColor and the alignment carry no such attribute; only the font name and size are tied to
    /// model rules here.
    /// </summary>
    [UseModelValidationRules(nameof(TextFormat.FontName))]
    public string FontName
    {
        get => editCopy.FontName;
        set => SetProperty(editCopy.FontName, value, editCopy, (m, v) => m.FontName = v);
    }

    [UseModelValidationRules(nameof(TextFormat.FontSize))]
    public double FontSize
    {
        get => editCopy.FontSize;
        set => SetProperty(editCopy.FontSize, value, editCopy, (m, v) => m.FontSize = v);
    }

    //We can't define the EnumVMs for the enums TextHorizontalAlignment and TextVerticalAlignment because they might be used in 
    //other data structures besides TextFormat and we want the textVM to distinguish the format of specific classes.
    #region Per class enum definitions
    public class TextHorizontalAlignmentVM : EnumViewModel<eTextHorizontalAlignment, TextHorizontalAlignmentVM>
    {
        /// <summary>
        /// These three instances are the options offered for horizontal alignment.
        /// </summary>
        public static readonly TextHorizontalAlignmentVM Left = new TextHorizontalAlignmentVM(eTextHorizontalAlignment.Left, "Left");
        public static readonly TextHorizontalAlignmentVM Center = new TextHorizontalAlignmentVM(eTextHorizontalAlignment.Center, "Center");
        public static readonly TextHorizontalAlignmentVM Right = new TextHorizontalAlignmentVM(eTextHorizontalAlignment.Right, "Right");

        protected TextHorizontalAlignmentVM(eTextHorizontalAlignment enumValue, string displayName) : base(enumValue, displayName)
        {
        }

        /// <summary>
        /// Each option already is its own view model type, so conversion returns the instance
        /// unchanged.
        /// </summary>
        protected override TextHorizontalAlignmentVM convertToSelf() => this;
    }
    #endregion
}

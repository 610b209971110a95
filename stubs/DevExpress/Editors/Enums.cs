// Stands in for DevExpress.Xpf.Editors.Validation's InvalidValueBehavior, DevExpress.Export's
// PasteMode and DevExpress.XtraEditors.DXErrorProvider's ErrorType.
namespace DevExpress.Xpf.Editors.Validation
{
    /// <summary>What a SpinEdit does when focus leaves it while its text is not a valid value.</summary>
    public enum InvalidValueBehavior
    {
        /// <summary>The focus stays in the editor until the text is valid.</summary>
        WaitForValidValue,
        /// <summary>The focus may leave; the editor stays marked invalid and the value is not taken.</summary>
        AllowLeaveEditor
    }
}

namespace DevExpress.Export
{
    /// <summary>How a TableView takes a row of pasted clipboard text.</summary>
    public enum PasteMode
    {
        /// <summary>The clipboard row is written into the grid row.</summary>
        Fill,
        /// <summary>The clipboard row is not written, and pasting stops there.</summary>
        Single
    }
}

namespace DevExpress.XtraEditors.DXErrorProvider
{
    /// <summary>How serious a cell's validation error is; it picks the colour the cell is marked with.</summary>
    public enum ErrorType
    {
        None,
        Information,
        Warning,
        Critical
    }
}

/*
 * Ctrl, Shift and Alt flags, plus a read-only isNone flag.
 */
namespace LORRAVIA.CommonCode.KeyboardShortcuts;

public interface IModifierKey
{
    bool isCtrl { get; set; }
    bool isShift { get; set; }
    bool isAlt { get; set; }
    bool isNone { get; }
}

/*
 * Defines the Ctrl+Z undo and Ctrl+Y redo gestures with their display text; each gesture property
 * creates a new KeyGesture on every access.
 */
using System.Windows.Input;

namespace LORRAVIA.CommonCode_WPF
{
    public static class UndoRedoShortcuts
    {
        public static KeyGesture UndoKeyGesture => new KeyGesture(Key.Z, ModifierKeys.Control);
        public static readonly string UndoGestureText = "Ctrl + Z";

        public static KeyGesture RedoKeyGesture => new KeyGesture(Key.Y, ModifierKeys.Control);
        public static readonly string RedoGestureText = "Ctrl + Y";
    }
}

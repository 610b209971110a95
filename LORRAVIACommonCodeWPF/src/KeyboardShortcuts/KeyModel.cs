using System.Windows.Input;
using LORRAVIA.CommonCode.KeyboardShortcuts;

namespace LORRAVIA.CommonCode_WPF.KeyboardShortcuts
{
    /// <summary>A WPF key as the shortcut code sees it: its value and its name.</summary>
    public class KeyModel : IKeyModel
    {
        public KeyModel(Key key)
        {
            Key = key;
        }

        public Key Key { get; }

        public int keyVal => (int)Key;

        public string keyName => Key.ToString();
    }

    /// <summary>The modifier keys of a shortcut.</summary>
    public class ModifierKey : IModifierKey
    {
        public bool isCtrl { get; set; }
        public bool isShift { get; set; }
        public bool isAlt { get; set; }
        public bool isNone => !isCtrl && !isShift && !isAlt;

        public ModifierKeys ToModifierKeys() =>
            (isCtrl ? ModifierKeys.Control : ModifierKeys.None)
            | (isShift ? ModifierKeys.Shift : ModifierKeys.None)
            | (isAlt ? ModifierKeys.Alt : ModifierKeys.None);
    }
}

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.KeyboardShortcuts;

namespace LORRAVIA.CommonCode_WPF.KeyboardShortcuts
{
    /// <summary>
    /// Reads shortcut texts such as "Ctrl+Shift+S" and binds them, as key bindings of the given
    /// element (the main window), to the commands they run.
    /// </summary>
    public class KeyHelper : IKeyHelper
    {
        private static readonly Dictionary<string, Key> namedKeys = new(StringComparer.OrdinalIgnoreCase)
        {
            ["+"] = Key.OemPlus, ["PLUS"] = Key.OemPlus, ["-"] = Key.OemMinus, ["MINUS"] = Key.OemMinus,
            ["DEL"] = Key.Delete, ["INS"] = Key.Insert, ["ESC"] = Key.Escape, ["ENTER"] = Key.Enter,
            ["PGUP"] = Key.PageUp, ["PGDN"] = Key.PageDown, [","] = Key.OemComma, ["."] = Key.OemPeriod,
            ["/"] = Key.OemQuestion, [";"] = Key.OemSemicolon, ["["] = Key.OemOpenBrackets, ["]"] = Key.OemCloseBrackets
        };

        private readonly UIElement target;
        private readonly List<KeyBinding> bindings = new();

        public KeyHelper(UIElement target)
        {
            this.target = target;
        }

        public bool IsFunctionKey(IKeyModel key) => (Key)key.keyVal is >= Key.F1 and <= Key.F24;

        public bool IsNoneKey(IKeyModel key) => (Key)key.keyVal == Key.None;

        /// <summary>The modifiers named before the key: "CTRL+SHIFT+S" (or "Ctrl + Shift + S") gives Ctrl and Shift.</summary>
        public IModifierKey GetModifiers(string input)
        {
            string text = input.ToUpperInvariant().Replace(" ", "");
            return new ModifierKey
            {
                isCtrl = text.Contains("CTRL+"),
                isShift = text.Contains("SHIFT+"),
                isAlt = text.Contains("ALT+")
            };
        }

        /// <summary>The key of a key name ("S", "F2", "1", "Delete", "+"); Key.None when the name is unknown.</summary>
        public IKeyModel KeyFromString(string input)
        {
            string text = input.Trim();
            if (namedKeys.TryGetValue(text, out Key named))
                return new KeyModel(named);
            if (text.Length == 1 && char.IsDigit(text[0]))
                return new KeyModel(Key.D0 + (text[0] - '0'));
            if (Enum.TryParse(text, true, out Key key) && Enum.IsDefined(typeof(Key), key) && !int.TryParse(text, out _))
                return new KeyModel(key);
            return new KeyModel(Key.None);
        }

        public void ClearBindings()
        {
            foreach (var binding in bindings)
                target.InputBindings.Remove(binding);
            bindings.Clear();
        }

        /// <summary>
        /// A key that WPF does not accept without modifiers (a letter or digit alone) is not bound,
        /// as the editor does not let such shortcuts be assigned.
        /// </summary>
        public void CreateKeyBinding(IKeyModel key, IModifierKey modifiers, IUICommandModel commandModel)
        {
            if (IsNoneKey(key) || commandModel?.relayCommand == null)
                return;
            ModifierKeys mods = modifiers is ModifierKey m ? m.ToModifierKeys()
                : (modifiers.isCtrl ? ModifierKeys.Control : 0) | (modifiers.isShift ? ModifierKeys.Shift : 0) | (modifiers.isAlt ? ModifierKeys.Alt : 0);
            KeyGesture gesture;
            try
            {
                gesture = new KeyGesture((Key)key.keyVal, mods);
            }
            catch (NotSupportedException)
            {
                return;
            }
            var binding = new KeyBinding(commandModel.relayCommand, gesture);
            target.InputBindings.Add(binding);
            bindings.Add(binding);
        }

        /// <summary>The key as written in a shortcut text: "S", "F2", "1", "+".</summary>
        public string getUserInputString(IKeyModel key)
        {
            Key k = (Key)key.keyVal;
            if (k is >= Key.D0 and <= Key.D9)
                return ((char)('0' + (k - Key.D0))).ToString();
            if (k is >= Key.NumPad0 and <= Key.NumPad9)
                return "NumPad" + (k - Key.NumPad0);
            foreach (var pair in namedKeys)
            {
                if (pair.Value == k && pair.Key.Length == 1)
                    return pair.Key;
            }
            return k.ToString();
        }
    }
}

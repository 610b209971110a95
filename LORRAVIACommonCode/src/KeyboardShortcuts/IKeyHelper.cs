/*
 * Parses key and modifier text into models and classifies keys. It binds key and modifier
 * combinations to UI commands, and ClearBindings drops bindings.
 */
namespace LORRAVIA.CommonCode.KeyboardShortcuts;

public interface IKeyHelper
{
    bool IsFunctionKey(IKeyModel key);
    bool IsNoneKey(IKeyModel key);
    IModifierKey GetModifiers(string input);
    IKeyModel KeyFromString(string input);
    void ClearBindings();
    void CreateKeyBinding(IKeyModel key, IModifierKey modifiers, IUICommandModel commandModel);
    string getUserInputString(IKeyModel key);
}

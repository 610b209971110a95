using CommunityToolkit.Mvvm.Messaging.Messages;
using LORRAVIA.CommonCode.Themes;

namespace DipsProject
{
    /// <summary>
    /// Message to change the theme between Light and Dark. 
    /// Like all messages, needs to be handled in a ViewModel. Any ViewModel can handle it.
    /// </summary>
    public class ChangeThemeMessage : ValueChangedMessage<Theme>
    {
        /// <summary>
        /// ValueChangedMessage exposes the theme as Value, and any registered view model may react
        /// to it.
        /// </summary>
        public ChangeThemeMessage(Theme newTheme) : base(newTheme)
        {}
    }
}

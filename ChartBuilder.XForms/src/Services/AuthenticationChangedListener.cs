/*
 * On each authentication change, applies a theme. A signed-in user gets their saved setting
 * through the theme manager's initialization, and a signed-out user gets the system theme.
 * Registration happens in the constructor, so the listener must exist before the first message is
 * sent.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.XForms.Messages;
using ChartBuilder.XForms.Utility;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core;
using ChartBuilder.Core.Messages;

namespace ChartBuilder.XForms.Services
{
    public class AuthenticationChangedListener
    {
        private readonly IThemeManager _themeManager;
        private readonly IAccountProvider _accountProvider;
        public AuthenticationChangedListener(IThemeManager themeManager, IAccountProvider accountProvider)
        {
            _themeManager = themeManager;
            _accountProvider = accountProvider;


            App.Messenger.Register<AuthenticationChangedMessage>(this, OnAuthenticationChanged);
        }

        private async void OnAuthenticationChanged(AuthenticationChangedMessage message)
        {
            App.Logger().Trace("Authentication changed or initialized. Update or initialize the app theme.");
            // Authentication state is read from the account provider when the message is handled,
            // not from the message itself.
            if(_accountProvider.IsAuthenticated)
			{
                await _themeManager.InitializeAsync();
			}
			else
			{
                //use the operating systems current UI mode if logged out.
                _themeManager.ChangeTheme(ApplicationTheme.System);
			}
		}
    }
}

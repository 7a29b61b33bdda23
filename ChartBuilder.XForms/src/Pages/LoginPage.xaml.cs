/*
 * Sets up the login screen: it resolves a fresh view model, builds the welcome label with the
 * inserted name shown in bold, and reacts to focus on the password field. On focus it scrolls the
 * login button into view and, on iOS only, shows a spacer frame whose height follows the keyboard
 * height reported by the keyboard service. On unfocus the spacer is hidden. The keyboard handler
 * added in the constructor is removed in Disposing.
 */
using System;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage
    {
        private IKeyboardService _keyboardService;

        private IKeyboardService KeyboardService
        {
            get => _keyboardService;
            set
            {
                // Skips the change notification when the same instance is assigned again.
                if (Equals(_keyboardService, value))
                    return;

                _keyboardService = value;
                OnPropertyChanged();
            }
        }

        public LoginPage()
        {
            ViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<ILoginViewModel>();

            InitializeComponent();

            var welroDex = Core.Resources.AppResources.WelroDexText;
            var welcome = string.Format(Core.Resources.AppResources.LoginWelcomeText, welroDex);
            
            var formattedString = new FormattedString();
            // Splits the text into three spans around the first occurrence of the name, so the
            // format string must contain it, or the -1 index makes Substring throw. For example,
            // 'Hi NAME!' gives 'Hi ', a bold 'NAME' and '!'.
            var index = welcome.IndexOf(welroDex, StringComparison.Ordinal);
            formattedString.Spans.Add(new Span{ Text = welcome.Substring(0, index) });
            formattedString.Spans.Add(new Span
            {
                Text = welroDex,
                FontSize = WelcomeTextLabel.FontSize,
                FontFamily = "BoldFont"
            });
            formattedString.Spans.Add(new Span{ Text = welcome.Substring(index + welroDex.Length) });

            WelcomeTextLabel.FormattedText = formattedString;

            PasswordEntry.FocusedEvent += PasswordEntry_FocusedEvent;
            PasswordEntry.UnfocusedEvent += PasswordEntry_UnfocusedEvent;

            KeyboardService = SimpleIoc.Default.GetInstance<IKeyboardService>();

            KeyboardService.KeyboardHeightChanged += KeyboardHeightChanged;
        }

        void KeyboardHeightChanged(object sender, double height)
        {
            // The spacer follows the latest height even while hidden, so it is already sized when
            // focus shows it.
            HiddenFrame.HeightRequest = height;
        }

        private void PasswordEntry_UnfocusedEvent(object sender, EventArgs e)
        {
            HiddenFrame.IsVisible = false;
        }

        private async void PasswordEntry_FocusedEvent(object sender, EventArgs e)
        {
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                HiddenFrame.IsVisible = true;
            }
            await MainScrollView.ScrollToAsync(LoginButton, ScrollToPosition.MakeVisible, true);
        }

        protected override void Disposing()
        {
            base.Disposing();
            
            // Removes the handler so the cached service instance no longer holds a reference to
            // this page.
            KeyboardService.KeyboardHeightChanged -= KeyboardHeightChanged;
        }
    }
}

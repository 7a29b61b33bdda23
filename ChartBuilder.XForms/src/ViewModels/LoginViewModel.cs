/*
 * Drives a login form: the username and password setters validate each field and enable the login
 * button only when both are non-blank. The login command checks connectivity, then authenticates
 * through the service inside the base class's busy wrapper. On success it commits autofill,
 * navigates and resets the form, and a full login also broadcasts LoggedInMessage. The other
 * commands open account creation or a forgot-password web page, or toggle password visibility.
 */
using GalaSoft.MvvmLight.Command;
using ChartBuilder.Core;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Services;
using System.Threading.Tasks;
using System.Windows.Input;

namespace ChartBuilder.XForms.ViewModels
{
    public class LoginViewModel : FormsViewModel, ILoginViewModel
    {
        #region private data members
        private readonly IAuthenticationService _authenticationService;
        private readonly IAutofillManager _autofillManager;

        /// <summary>
        /// Both fields start as empty strings, so the constructor's SetEnableLoginButton computes
        /// false.
        /// </summary>
        private string _username = string.Empty;
        private string _password = string.Empty;

        private bool _enableLoginButton;
        private string _usernameErrorText;
        private string _passwordErrorText;
        private bool _showPassword;
        /// <summary>
        /// This starts true, but the constructor sets it to false, so a binding reads false after
        /// construction.
        /// </summary>
        private bool _showCreateAccount = true;
        #endregion

        public LoginViewModel(
            IAuthenticationService authenticationService,
            IAutofillManager autofillManager)
        {
            _authenticationService = authenticationService;
            _autofillManager = autofillManager;

            // This runs before the commands are created, with both fields empty, so the button
            // starts disabled.
            SetEnableLoginButton();

            LoginCommand = new RelayCommand(async () => await LoginAsync());
            CreateAccountCommand = new RelayCommand(async () => await OpenCreateAccountAsync());
            ForgotPasswordCommand = new RelayCommand(async () => await ForgotPasswordAsync());
            ToggleShowPasswordCommand = new RelayCommand(ToggleShowPassword);

            ShowCreateAccount = false;
        }

        #region Properties
        public bool EnableLoginButton
        {
            get => _enableLoginButton;
            set
            {
                if (_enableLoginButton == value)
                {
                    return;
                }

                _enableLoginButton = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Upper-cased with the current culture each time it is read.
        /// </summary>
        public string LogInText => AppResources.LogInText.ToUpper();

        public string Username
        {
            get => _username;
            set
            {
                if (string.Equals(_username, value)) { return; }
                _username = value;
                RaisePropertyChanged();
                // Blank or whitespace-only input shows the required message, and any other value
                // clears it to an empty string; setting Username to null therefore shows the
                // message.
                UsernameErrorText = string.IsNullOrWhiteSpace(Username) ? AppResources.FieldRequiredText : "";
                SetEnableLoginButton();
            }
        }

        public string UsernameErrorText
        {
            get => _usernameErrorText;
            set
            {
                if (string.Equals(_usernameErrorText, value)) { return; }
                _usernameErrorText = value;
                RaisePropertyChanged();
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                if (string.Equals(_password, value)) { return; }
                _password = value;
                RaisePropertyChanged();
                // Same rule as Username: the error text is updated first, then the button state is
                // recomputed from both fields.
                PasswordErrorText = string.IsNullOrWhiteSpace(Password) ? AppResources.FieldRequiredText : "";
                SetEnableLoginButton();
            }
        }

        public string PasswordErrorText
        {
            get => _passwordErrorText;
            set
            {
                if (string.Equals(_passwordErrorText, value)) { return; }
                _passwordErrorText = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowPassword
        {
            get => _showPassword;
            set
            {
                if (_showPassword == value) { return; }
                _showPassword = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowCreateAccount
        {
            get => _showCreateAccount;
            set
            {
                if (_showCreateAccount == value) { return; }
                _showCreateAccount = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        #region Commands
        public ICommand LoginCommand { get; }
        public ICommand CreateAccountCommand { get; }
        public ICommand ForgotPasswordCommand { get; }
        public ICommand ToggleShowPasswordCommand { get; }
        #endregion

        #region Private event handlers
        /// <summary>
        /// Offline, a dialog is shown and no authentication is attempted.
        /// </summary>
        private async Task LoginAsync()
        {
            if (!App.Connectivity.IsConnected)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.OfflineMessageGenericActionText, AppResources.OfflineChartBuilderMessageText);
                return;
            }

            await RunIsBusyTaskAsync(async () =>
            {
                // Any result that is neither authenticated nor organization-selection-required
                // leaves the form as typed and navigates nowhere.
                var result = await _authenticationService.AuthenticateAsync(Username, Password);
                if (result.IsAuthenticated)
                {
                    _autofillManager.Commit();
                    await FormsApp.Navigation.NavigateToAsync("///main");
                    // Sent after navigating to main; the library view model handles it by dropping
                    // its lists. No message is sent on the organization-selection path.
                    MessengerInstance.Send<LoggedInMessage>(new LoggedInMessage());
                    ResetState();
                }
                else if (result.Type == Core.Enum.AuthenticationResultType.OrganizationSelectionRequired)
                {
                    _autofillManager.Commit();
                    await FormsApp.Navigation.NavigateToAsync("organizationSelection");
                    ResetState();
                }
            });
        }

        /// <summary>
        /// Account creation also needs a connection, and it is reached through the ///register
        /// route.
        /// </summary>
        private async Task OpenCreateAccountAsync()
        {
            if (!App.Connectivity.IsConnected)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.OfflineMessageGenericActionText, AppResources.OfflineChartBuilderMessageText);
                return;
            }
            await FormsApp.Navigation.NavigateToAsync("///register");
        }

        private void SetEnableLoginButton()
        {
            // Reads the fields rather than the properties and treats whitespace as blank, so a
            // username made only of spaces keeps the button disabled.
            EnableLoginButton = !string.IsNullOrWhiteSpace(_username) && !string.IsNullOrWhiteSpace(_password);
        }

        private async Task ForgotPasswordAsync()
        {
            // Builds the forgot-password link from the base address the app resolves, then opens
            // it through the inherited OpenWebLinkAsync.
            var baseAddress = App.ResolveMTBaseAddress();
            var webLink = $"{baseAddress}/forgot.aspx";
            await OpenWebLinkAsync(webLink);
        }

        private void ToggleShowPassword() => ShowPassword = !ShowPassword;
        #endregion

        /// <summary>
        /// Setting each field to null makes its setter post the required-field error, and clearing
        /// the error texts afterwards hides it again, so this order matters. The login button ends
        /// disabled and the password is hidden.
        /// </summary>
        private void ResetState()
        {
            Username = null;
            UsernameErrorText = null;
            Password = null;
            PasswordErrorText = null;
            ShowPassword = false;
        }
    }
}

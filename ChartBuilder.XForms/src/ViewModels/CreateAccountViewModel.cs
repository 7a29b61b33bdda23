/*
 * Backs the account sign-up form. Bindable properties hold the entered name, e-mail, passwords and
 * terms choice, and each is paired with a validation message that the view shows for that field.
 * The Next command clears old messages and runs CreateAccountViewModelValidator over the whole
 * view model. It then either navigates to the survey page with the entered details or routes each
 * error to its field's message property. The create-account command checks connectivity and
 * registers through the authentication service; on success it sends a LoggedInMessage, then
 * navigates to the main route. Other commands open the login route, the terms and privacy links
 * for CurrentAccount, and a help dialog.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Core;
using static ChartBuilder.Core.Constants;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.ViewModel.Validators;
using ChartBuilder.XForms.Pages;
using FluentValidation;
using GalaSoft.MvvmLight.Command;

namespace ChartBuilder.XForms.ViewModels
{
    /// <summary>
    /// Commands are created once in the constructor and exposed as get-only properties. Every form
    /// field raises PropertyChanged, so bound controls and the validator see the same current
    /// values.
    /// </summary>
    public class CreateAccountViewModel : FormsViewModel, IFormsCreateAccountViewModel, ICreateAccountViewModel
    {
        private readonly IAuthenticationService _authenticationService;
        private string _firstName;
        private string _firstNameValidationText;
        private string _lastName;
        private string _lastNameValidationText;
        private string _email;
        private string _emailValidationText;
        private string _password;
        private string _passwordValidationText;
        private string _confirmPassword;
        private string _confirmPasswordValidationText;
        private bool _acceptsTerms;
        private string _acceptsTermsValidationText;
        private bool _showAcceptTermsValidationLabel;
        /// <summary>
        /// Sent to RegisterAccountAsync as the last argument; nothing in this class assigns it, so
        /// its value comes only from binding.
        /// </summary>
        private bool _isIndividual;
        private bool _showCreateAccountButton;

        public CreateAccountViewModel(IAuthenticationService authenticationService)
        {
            _authenticationService = authenticationService;

            // Each async body is awaited inside a lambda that RelayCommand runs as a plain Action,
            // so Execute returns at the first await and the caller cannot observe completion or
            // failure.
            CreateAccountCommand = new RelayCommand(async () => await CreateAccountAsync());
            OpenTermsCommand = new RelayCommand(async () => await OpenTermsofUseAsync());
            OpenPrivacyPolicyCommand = new RelayCommand(async () => await OpenPrivacyPolicyAsync());
            NextCommand = new RelayCommand(async () => await OpenSurveyAsync());
            HelpMeChooseCommand = new RelayCommand(ShowHelpMeChooseDialog);
            LoginCommand = new RelayCommand(async () => await OpenLoginAsync());
        }

        public ICommand CreateAccountCommand { get; }
        public ICommand OpenTermsCommand { get; }
        public ICommand OpenPrivacyPolicyCommand { get; }
        public ICommand NextCommand { get; }
        public ICommand HelpMeChooseCommand { get; }
        public ICommand LoginCommand { get; }

        public string FirstName
        {
            get => _firstName;
            set
            {
                // Unchanged values are skipped so no PropertyChanged fires. string.Equals here
                // compares ordinally, so a change of case alone counts as new, and so does null
                // versus empty; the other setters follow the same rule.
                if (string.Equals(_firstName, value)) return;
                _firstName = value;
                RaisePropertyChanged(nameof(FirstName));
            }
        }

        public string FirstNameValidationText
        {
            get => _firstNameValidationText;
            set
            {
                if (string.Equals(_firstNameValidationText, value)) return;
                _firstNameValidationText = value;
                RaisePropertyChanged(nameof(FirstNameValidationText));
            }
        }
        
        public string LastName
        {
            get => _lastName;
            set
            {
                if (string.Equals(_lastName, value)) return;
                _lastName = value;
                RaisePropertyChanged(nameof(LastName));
            }
        }

        public string LastNameValidationText
        {
            get => _lastNameValidationText;
            set
            {
                if (string.Equals(_lastNameValidationText, value)) return;
                _lastNameValidationText = value;
                RaisePropertyChanged(nameof(LastNameValidationText));
            }
        }
        
        public string Email
        {
            get => _email;
            set
            {
                if (string.Equals(_email, value)) return;
                _email = value;
                RaisePropertyChanged(nameof(Email));
            }
        }

        public string EmailValidationText
        {
            get => _emailValidationText;
            set
            {
                if (string.Equals(_emailValidationText, value)) return;
                _emailValidationText = value;
                RaisePropertyChanged(nameof(EmailValidationText));
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                if (string.Equals(_password, value)) return;
                _password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        public string PasswordValidationText
        {
            get => _passwordValidationText;
            set
            {
                if (string.Equals(_passwordValidationText, value)) return;
                _passwordValidationText = value;
                RaisePropertyChanged(nameof(PasswordValidationText));
            }
        }

        public string ConfirmPassword
        {
            get => _confirmPassword;
            set
            {
                if (string.Equals(_confirmPassword, value)) return;
                _confirmPassword = value;
                RaisePropertyChanged(nameof(ConfirmPassword));
            }
        }

        public string ConfirmPasswordValidationText
        {
            get => _confirmPasswordValidationText;
            set
            {
                if (string.Equals(_confirmPasswordValidationText, value)) return;
                _confirmPasswordValidationText = value;
                RaisePropertyChanged(nameof(ConfirmPasswordValidationText));
            }
        }

        public bool AcceptsTerms
        {
            get => _acceptsTerms;
            set
            {
                if (_acceptsTerms == value) return;
                _acceptsTerms = value;
                RaisePropertyChanged(nameof(AcceptsTerms));
            }
        }

        public string AcceptsTermsValidationText
        {
            get => _acceptsTermsValidationText;
            set
            {
                if (string.Equals(_acceptsTermsValidationText, value)) return;
                _acceptsTermsValidationText = value;
                RaisePropertyChanged(nameof(AcceptsTermsValidationText));
            }
        }

        public bool ShowAcceptTermsValidationLabel
        {
            get => _showAcceptTermsValidationLabel;
            set
            {
                if (_showAcceptTermsValidationLabel == value) return;
                _showAcceptTermsValidationLabel = value;
                RaisePropertyChanged(nameof(ShowAcceptTermsValidationLabel));
            }
        }

        public bool IsIndividual
        {
            get => _isIndividual;
            set
            {
                if (_isIndividual == value) return;
                _isIndividual = value;
                RaisePropertyChanged(nameof(IsIndividual));
            }
        }

        public bool ShowCreateAccountButton
        {
            get => _showCreateAccountButton;
            set
            {
                if (_showCreateAccountButton == value) return;
                _showCreateAccountButton = value;
                RaisePropertyChanged(nameof(ShowCreateAccountButton));
            }
        }

        /// <summary>
        /// Prefills the form from navigation arguments after the base initialization has run. The
        /// whole block runs only when a FirstName key is present; LastName, Email and Password are
        /// then copied one by one if present, and absent ones keep their current value. Example:
        /// args holding only Email change nothing, while args holding FirstName and Email set just
        /// those two fields.
        /// </summary>
        public override async Task InitializeAsync(Dictionary<string, string> args)
        {
            await base.InitializeAsync(args);
            
            if (args != null && args.ContainsKey("FirstName"))
            {
                if (args.TryGetValue("FirstName", out string firstName))
                {
                    FirstName = firstName;
                }
                
                if (args.TryGetValue("LastName", out string lastName))
                {
                    LastName = lastName;
                }
                
                if (args.TryGetValue("Email", out string email))
                {
                    Email = email;
                }
                
                if (args.TryGetValue("Password", out string password))
                {
                    Password = password;
                }
            }
        }

        private async Task OpenLoginAsync()
        {
            await FormsApp.Navigation.NavigateToAsync("///login");
        }

        private async Task OpenSurveyAsync()
        {
            // Earlier messages are cleared first because the loop below only writes fields that
            // fail now; without this, a corrected field would keep its old error.
            ResetValidationText();
            
            var validator = new CreateAccountViewModelValidator();
            var validationResult = validator.Validate(this);

            if (validationResult.IsValid)
            {
                // The survey opens only when every rule passes. The entered details, the password
                // included, travel as navigation arguments built by SurveyPageNavigationArgs.
                var args = new SurveyPageNavigationArgs(FirstName, LastName, Email, Password);
                await FormsApp.Navigation.NavigateToAsync("surveyPage", args.ToNavigationArgs());
            }
            else
            {
                // Errors are applied in the order the validator returns them, so when one property
                // fails several rules, the last message overwrites the earlier ones.
                foreach (var error in validationResult.Errors)
                {
                    SetValidationTextProperty(error.PropertyName, error.ErrorMessage);
                }
            }
        }

        /// <summary>
        /// The terms label flag is cleared along with the texts because it is the only message
        /// whose visibility is a separate property.
        /// </summary>
        private void ResetValidationText()
        {
            FirstNameValidationText = "";
            LastNameValidationText = "";
            EmailValidationText = "";
            PasswordValidationText = "";
            ConfirmPasswordValidationText = "";
            AcceptsTermsValidationText = "";
            ShowAcceptTermsValidationLabel = false;
        }

        /// <summary>
        /// Maps a validator property name to its message property. Names must match the nameof
        /// values exactly, so an error reported under any other name falls to the default case and
        /// is never shown.
        /// </summary>
        private void SetValidationTextProperty(string propertyName, string errorMessage)
        {
            switch (propertyName)
            {
                case nameof(FirstName):
                    FirstNameValidationText = errorMessage;
                    break;
                case nameof(LastName):
                    LastNameValidationText = errorMessage;
                    break;
                case nameof(Email):
                    EmailValidationText = errorMessage;
                    break;
                case nameof(Password):
                    PasswordValidationText = errorMessage;
                    break;
                case nameof(ConfirmPassword):
                    ConfirmPasswordValidationText = errorMessage;
                    break;
                // The terms message also needs its label switched on; ResetValidationText switches
                // it off again on the next attempt.
                case nameof(AcceptsTerms):
                    AcceptsTermsValidationText = errorMessage;
                    ShowAcceptTermsValidationLabel = true;
                    break;
                default: break;
            }
        }

        private async Task CreateAccountAsync()
        {
            // When offline, a dialog is shown and the authentication service is never called.
            if (!Core.App.Connectivity.IsConnected)
            {
                await Core.App.UserNotifier.ShowOptionsDialogAsync(
                    AppResources.OfflineMessageGenericActionText,
                    AppResources.OfflineChartBuilderMessageText,
                    "OK");
            }
            else
            {
                await RunIsBusyTaskAsync(async () =>
                {
                    var result = await _authenticationService.RegisterAccountAsync(FirstName, LastName, Email, Email,
                        Password, null, IsIndividual);

                    // Registration runs through the base class's RunIsBusyTaskAsync. Only an
                    // authenticated result leads anywhere: the LoggedInMessage is sent before
                    // navigating to the main route. Any other result leaves the user on this
                    // screen with no message from this method.
                    if (result.IsAuthenticated)
                    {
                        MessengerInstance.Send(new Core.Messages.LoggedInMessage());
                        await FormsApp.Navigation.NavigateToAsync("///main");
                    }
                });
            }
        }

        private async Task OpenTermsofUseAsync()
        {
            // The address depends on CurrentAccount from the base class; WebLinks resolves it and
            // OpenWebLinkAsync opens it, and the privacy link below works the same way.
            var link = WebLinks.ResolveTermsWebLink(CurrentAccount);
            await OpenWebLinkAsync(link);
        }
        
        private async Task OpenPrivacyPolicyAsync()
        {
            var link = WebLinks.ResolvePrivacyWebLink(CurrentAccount);
            await OpenWebLinkAsync(link);
        }

        /// <summary>
        /// Declared async void so it fits RelayCommand's Action; the command returns as soon as the
        /// dialog is requested, not when it is dismissed.
        /// </summary>
        private async void ShowHelpMeChooseDialog()
        {
            await Core.App.UserNotifier.ShowOptionsDialogAsync(
                    AppResources.NotSureWhatToPickDetailText,
                    AppResources.NotSureWhatToPickTitleText,
                    AppResources.DismissText);
        }
    }
}

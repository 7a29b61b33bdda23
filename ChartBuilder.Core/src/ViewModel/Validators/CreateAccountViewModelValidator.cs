/*
 * Validates the create-account form with FluentValidation: both names are required, email and
 * password must also match their patterns, the confirmation must equal the password, and terms
 * must be accepted, each failure carrying an AppResources message.
 */
using ChartBuilder.Core.Resources;
using FluentValidation;

namespace ChartBuilder.Core.ViewModel.Validators
{
    public class CreateAccountViewModelValidator : AbstractValidator<ICreateAccountViewModel>
    {
        private const string EMAIL_REGEX = @"^\s*\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*\s*$";
        /// <summary>
        /// Needs a digit, a lowercase and an uppercase letter, and 8 to 50 characters: "Passw0rd"
        /// passes, "passw0rd" fails for lack of an uppercase letter.
        /// </summary>
        private const string PASSWORD_REGEX = @"^(?=.*\d)(?=.*[a-z])(?=.*[A-Z]).{8,50}$";

        public CreateAccountViewModelValidator()
        {
            RuleFor(x => x.FirstName).NotEmpty().WithMessage(AppResources.FieldRequiredText);
            RuleFor(x => x.LastName).NotEmpty().WithMessage(AppResources.FieldRequiredText); 
            RuleFor(x => x.Email).NotEmpty().WithMessage(AppResources.FieldRequiredText).Matches(EMAIL_REGEX).WithMessage(AppResources.EmailValidationText); ;
            RuleFor(x => x.Password).NotEmpty().WithMessage(AppResources.FieldRequiredText).Matches(PASSWORD_REGEX).WithMessage(AppResources.PasswordRequiredText);
            // The match check is skipped while Password is null or whitespace.
            RuleFor(x => x.ConfirmPassword).NotEmpty().WithMessage(AppResources.ConfirmPasswordEmptyValidationText).Must(MatchPassword).When(x=>!string.IsNullOrWhiteSpace(x.Password)).WithMessage(AppResources.ConfirmPasswordValidationText);           
            RuleFor(x => x.AcceptsTerms).Equal(true).WithMessage(AppResources.AcceptTermsValidationText);
        }

        private bool MatchPassword(ICreateAccountViewModel viewModel, string confirmPassword)
        {
            // Zero from string.Compare means the two strings compare equal, case included.
            return string.Compare(viewModel.Password, confirmPassword) == 0;
        }
    }

}

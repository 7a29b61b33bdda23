/*
 * Requires the help and support issue text to be non-empty, reporting the shared field-required
 * message otherwise.
 */
using ChartBuilder.Core.Resources;
using FluentValidation;

namespace ChartBuilder.Core.ViewModel.Validators
{
    public class HelpAndSupportViewModelValidator : AbstractValidator<IHelpAndSupportViewModel>
    {
        public HelpAndSupportViewModelValidator()
        {
            RuleFor(x => x.IssueText).NotEmpty().WithMessage(AppResources.FieldRequiredText);         
        }
    }
}

/*
 * Gives callers a single validation message to show instead of the full error list.
 */
using FluentValidation.Results;

namespace ChartBuilder.Core.Utility
{
    public static class FluentValidationExtensions
    {
        public static string GetFirstErrorMessage(this ValidationResult validationResult)
        {
            //returns the first error message or "" if valid
            if (validationResult.IsValid == true)
            {
                return "";
            }

            // An invalid result always has at least one error, because FluentValidation's IsValid
            // means the error list is empty.
            return validationResult.Errors[0].ErrorMessage;
        }
    }
}

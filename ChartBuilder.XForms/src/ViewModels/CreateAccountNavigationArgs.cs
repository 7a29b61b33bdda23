/*
 * Carries the create-account page's reset flag and turns it into the string dictionary used as
 * navigation arguments, with the flag written as "True" or "False".
 */
using System.Collections.Generic;

namespace ChartBuilder.XForms.ViewModels
{
    public class CreateAccountNavigationArgs
    {
        public CreateAccountNavigationArgs(bool resetFields)
        {
            ResetFields = resetFields;
        }

        public bool ResetFields { get; }

        public Dictionary<string, string> ToNavigationArgs()
        {
            return new Dictionary<string, string>
            {
                { nameof(ResetFields), ResetFields.ToString() },
            };
        }
    }
}

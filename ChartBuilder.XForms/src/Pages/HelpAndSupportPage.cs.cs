/*
 * Carries one help-and-support issue value and turns it into a string dictionary for page
 * navigation, keyed "Issue" with the enum's name text.
 */
using System;
using System.Collections.Generic;
using ChartBuilder.Core.Enum;

namespace ChartBuilder.XForms.Pages
{
    public class HelpAndSupportPageNavigationArgs
    {
        public Core.Enum.HelpAndSupportIssue Issue { get; }
        public HelpAndSupportPageNavigationArgs(Core.Enum.HelpAndSupportIssue issue)
        {
            Issue = issue;
        }

        public Dictionary<string, string> ToNavigationArgs()
        {
            // The key comes from nameof, so renaming the Issue property changes the key that
            // readers of this dictionary must use.
            Dictionary<string, string> navigationParameter = new Dictionary<string, string>()
            {
                {nameof(Issue), Issue.ToString()},
            };

            return navigationParameter;
        }
    }
}

using System.Diagnostics.CodeAnalysis;

namespace ChartBuilder.XForms.Utility
{
    public class FormsCopyrightSection : FormsMeasuredSection
    {
        public FormsCopyrightSection(string copyrightText)
        {
            Height = 65f;
            CopyrightText = copyrightText;
        }

        public string CopyrightText { get; }
    }
}

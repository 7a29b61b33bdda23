/*
 * Markup extension that treats Text as a resource key and returns the matching AppResources string
 * for the current culture, optionally upper-cased.
 */
using ChartBuilder.Core.Resources;
using System;
using System.Globalization;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Extensions
{
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }
        public bool ToUpperCase { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return null;

            string translatedText = AppResources.ResourceManager.GetString(Text, CultureInfo.CurrentCulture);

            if (ToUpperCase)
            {
                // Invariant upper-casing makes the result independent of culture-specific casing
                // rules, such as the Turkish dotted I.
                translatedText = translatedText?.ToUpperInvariant();
            }

            return translatedText;
        }
    }
}

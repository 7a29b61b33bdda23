/*
 * Page for account creation that shows a sentence with tappable Terms of Use and Privacy Policy
 * links. The constructor resolves the view model before building the markup, and AcceptTermsText
 * splits the formatted resource sentence into spans around the two link texts, wiring each link to
 * a view model command.
 */
using ChartBuilder.Core.Resources;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Utility;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;

using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ChartBuilder.XForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateAccountPage : MvvmContentPage
    {
        public CreateAccountPage()
        {
            // Resolved uncached, so each page gets its own view model instance, set before
            // InitializeComponent.
            this.ViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<IFormsCreateAccountViewModel>();

            this.InitializeComponent();
        }

        public FormattedString AcceptTermsText
        {
            // Rebuilds a new FormattedString, with new spans and recognizers, on every read.
            get { return this.ConfigureAcceptTermsLabel(); }
        }
        private FormattedString ConfigureAcceptTermsLabel()
        {
            var acceptTermsAltText = AppResources.AcceptTermsAltText;
            var termsText = AppResources.TermsOfUseText;
            var privacyPolicyText = AppResources.PrivacyPolicyText;

            var primaryColor = ColorUtility.GetFromResource("AccentColor");

            // adding parameters
            acceptTermsAltText = string.Format(acceptTermsAltText, termsText, privacyPolicyText);

            // Both link texts must be found, with privacy after terms, or the Substring calls
            // throw ArgumentOutOfRangeException.
            var indexofTermsText = acceptTermsAltText.IndexOf(termsText, StringComparison.OrdinalIgnoreCase);
            var indexOfPrivacyPolicyText = acceptTermsAltText.IndexOf(privacyPolicyText, StringComparison.OrdinalIgnoreCase);

            var fSpan1 = new Span() { Text = acceptTermsAltText.Substring(0, indexofTermsText) };
            var fSpan2 = new Span
            {
                Text = termsText,
                TextColor = primaryColor
            };
            // The cast throws if the resolved view model is not a CreateAccountViewModel.
            fSpan2.GestureRecognizers.Add(new TapGestureRecognizer { Command = ((CreateAccountViewModel) this.ViewModel).OpenTermsCommand });

            var tempStrIndex = indexofTermsText + termsText.Length;

            // For "Accept Terms and Privacy", terms is at index 7, tempStrIndex is 12 and privacy
            // is at 17, so this span is " and ".
            var fSpan3 = new Span() { Text = acceptTermsAltText.Substring(tempStrIndex, indexOfPrivacyPolicyText - tempStrIndex) };
            var fSpan4 = new Span
            {
                Text = privacyPolicyText,
                TextColor = primaryColor
            };
            fSpan4.GestureRecognizers.Add(new TapGestureRecognizer { Command = ((CreateAccountViewModel) this.ViewModel).OpenPrivacyPolicyCommand });

            var fString = new FormattedString();
            fString.Spans.Add(fSpan1);
            fString.Spans.Add(fSpan2);
            fString.Spans.Add(fSpan3);
            fString.Spans.Add(fSpan4);

            return fString;
        }
    }
}

/*
 * Builds the XAML-compiled card and forwards taps on its grid to the Command inherited from
 * CommandView, passing CommandParameter.
 */
using ChartBuilder.Core.Domain;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionCardView
    {
        public SubscriptionCardView()
        {
            InitializeComponent();
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // With no Command bound, a tap does nothing rather than throwing.
            this.Command?.Execute(this.CommandParameter);
        }
    }
}

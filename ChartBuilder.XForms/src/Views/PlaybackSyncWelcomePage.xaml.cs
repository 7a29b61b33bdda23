/*
 * Shows a popup page that can remove the topmost popup, with animation, from the popup navigation
 * stack.
 */
namespace ChartBuilder.XForms.Views
{
    using Rg.Plugins.Popup.Pages;
    using Rg.Plugins.Popup.Services;
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    public partial class PlaybackSyncWelcomePage : PopupPage
    {
        
        public PlaybackSyncWelcomePage()
        {
            this.InitializeComponent();
        }

        private async void Close(object sender, EventArgs e)
        {
            // Pops whichever popup is on top of the stack, which is not necessarily this page.
            await PopupNavigation.Instance.PopAsync(true);
        }
	}
}

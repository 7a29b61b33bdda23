/*
 * Popup that shows a message with an image and closes after a delay, 1000 ms by default. The page
 * is its own binding context, so its XAML binds to Message and ImageResource. On appearing, a
 * one-shot timer pops every open popup, not just this one.
 */
using System;
using System.Threading.Tasks;
 using ChartBuilder.Core;
 using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
 using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPage : PopupPage
    {
        private double _showForMilliseconds;

        public NotificationPage(string message, string imageResource, double showForMilliseconds = 1000)
        {
            _showForMilliseconds = showForMilliseconds;
            Message = message;
            ImageResource = imageResource;

            BindingContext = this;
            InitializeComponent();
        }

        public string Message { get; }

        public string ImageResource { get; }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Device.StartTimer(TimeSpan.FromMilliseconds(_showForMilliseconds), () =>
            {
                try
                {
                    // A fault in the async pop is logged by the continuation, while the catch
                    // handles anything thrown synchronously.
                    PopupNavigation.Instance.PopAllAsync(true).ContinueWith(
                        t => App.Logger().Error(t.Exception, "Error trying to close the popup"),
                        TaskContinuationOptions.OnlyOnFaulted);
                }
                catch (Exception e)
                {
                    App.Logger().Error(e, "Error trying to close the popup");
                }

                // Returning false stops the timer after a single run.
                return false;
            });
        }
    }
}

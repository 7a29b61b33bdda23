/*
 * A loading view that plays a Lottie animation from an embedded resource, carries a bindable busy
 * message, and passes progress animations on to its progress bar.
 */
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.ViewModels;
using Lottie.Forms;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChartLoadingAnimationView : StackLayout
    {
        /// <summary>
        /// The bindable property defaults to null and binds one way.
        /// </summary>
        public static BindableProperty SetlistSongBusyMessageProperty =
            BindableProperty.Create("SetlistSongBusyMessage", typeof(string), typeof(ChartLoadingAnimationView), null, BindingMode.OneWay);

        public ChartLoadingAnimationView()
        {
            InitializeComponent();
            // This must follow InitializeComponent, which creates the animationView element from
            // the XAML.
            animationView.AnimationSource = AnimationSource.EmbeddedResource;
        }

        public string SetlistSongBusyMessage
        {
            get => (string)GetValue(SetlistSongBusyMessageProperty);
            set
            {
                // Ordinal comparison means that only an exact character match skips the update and
                // its change notification.
                if (string.Equals(SetlistSongBusyMessage, value, StringComparison.Ordinal))
                    return;
                SetValue(SetlistSongBusyMessageProperty, value);
                OnPropertyChanged("SetlistSongBusyMessage");
            }
        }

        public Task<bool> ProgressTo(double value, uint length, Easing easing)
        {
            // The returned task comes straight from the progress bar's own animation.
            return _progressBar.ProgressTo(value, length, easing);
        }
    }
}

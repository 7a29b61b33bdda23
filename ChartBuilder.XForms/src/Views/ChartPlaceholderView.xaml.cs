/*
 * Decides which placeholder notices a chart page shows: a subscribe prompt, a request-chart option
 * and an offline message. Its state comes from a PlaceholderChartPage binding context and is
 * recomputed when that context changes, when connectivity changes, and when a customizations
 * message names IsSongMapEnabled. The constructor subscribes to connectivity and messenger events,
 * and ChartPage_Disposed releases them once the bound BaseChartPage raises Disposed.
 */
using System;
using ChartBuilder.Core;
using Thickness = Xamarin.Forms.Thickness;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.XForms.Messages;
using ChartBuilder.XForms.Utility;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChartPlaceholderView : ContentView
    {
        /// <summary>
        /// Resolved from SimpleIoc in the constructor and read only to check whether the account is
        /// subscribed.
        /// </summary>
        private IAccountProvider _accountProvider { get; }

        private bool _showSubscribe;

        public bool ShowSubscribe
        {
            get { return _showSubscribe; }
            // Raises PropertyChanged only on a real change, so repeated calls to
            // InitializeChartInfo do not refresh bindings needlessly.
            private set
            {
                if (_showSubscribe == value)
                {
                    return;
                }

                _showSubscribe = value;

                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Evaluated on every read rather than stored, so any change to its inputs must be followed
        /// by OnPropertyChanged(nameof(ShowRequestChart)).
        /// </summary>
        public bool ShowRequestChart => ResolveShowRequestChart();

        public bool ShowOfflineMessage => !App.Connectivity.IsConnected;

        public ChartPlaceholderView()
        {
            InitializeComponent();
            _accountProvider = SimpleIoc.Default.GetInstance<IAccountProvider>();

            // Both subscriptions stay active until ChartPage_Disposed runs for the bound page.
            App.Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
            App.Messenger.Register<FormsChartCustomizationsChangedMessage>(this, HandleChartCustomizationsChangedMessage);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext != null)
            {
                InitializeChartInfo();

                if (BindingContext is BaseChartPage chartPage)
                {
                    chartPage.Disposed += ChartPage_Disposed;
                }
            }
        }

        private bool ResolveShowRequestChart()
        {
            var chartPage = (PlaceholderChartPage)BindingContext;
            var showRequestChart = false;
            if (chartPage != null)
            {
                // True only for a chart that is not unlockable, is a DralalioChart, and only while
                // online; a null BindingContext gives false.
                showRequestChart = !chartPage.Chart.Unlockable && chartPage.Chart.ChartType == ChartContentType.DralalioChart && App.Connectivity.IsConnected;
            }
            return showRequestChart;
        }

        private void InitializeChartInfo()
        {
            var chartPage = BindingContext as PlaceholderChartPage;
            if (chartPage != null && chartPage.Chart != null)
            {
                // For example, an unlockable DralalioChart that is not blocked, viewed by an
                // unsubscribed account, shows the prompt; once IsSubscribed is true it does not.
                ShowSubscribe = chartPage.Chart.Unlockable && chartPage.Chart.ChartType == ChartContentType.DralalioChart && !chartPage.Chart.ContentBlocked && !_accountProvider.IsSubscribed;
                OnPropertyChanged(nameof(ShowRequestChart));

                if (chartPage.Chart is SetlistMeasuredChart && FormsApp.ChartCustomizations.IsSongMapEnabled)
                {
                    // Phones get 18 units of space below the image frame, and other idioms get 32.
                    var bottomMargin = Device.Idiom == TargetIdiom.Phone ? 18 : 32;
                    var frameMargin = new Thickness(0, 0, 0, bottomMargin);
                    _imageFrame.Margin = frameMargin;
                }
            }
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            OnPropertyChanged(nameof(ShowOfflineMessage));
            OnPropertyChanged(nameof(ShowRequestChart));
        }

        private void ChartPage_Disposed(object sender, EventArgs e)
        {
            var pg = sender as BaseChartPage;
            if (pg != null)
            {
                // Detaching here means this cleanup runs once for a given page.
                pg.Disposed -= ChartPage_Disposed;
            }
            App.Logger().Trace("Placeholder Page is closing - no longer need to listen to messages.");

            App.Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
            App.Messenger.Unregister<FormsChartCustomizationsChangedMessage>(this, HandleChartCustomizationsChangedMessage);
        }

        private void HandleChartCustomizationsChangedMessage(FormsChartCustomizationsChangedMessage message)
        {
            // InitializeChartInfo reads only the song map setting, so other customization changes
            // are ignored.
            if (message.CustomizationPropertyNames.Contains("IsSongMapEnabled"))
            {
                InitializeChartInfo();
            }
        }
    }
}

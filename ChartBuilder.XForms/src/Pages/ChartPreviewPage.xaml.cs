/*
 * Shows a chart preview page: Shell query values are passed to the page as navigation arguments,
 * and a fresh view model taken from SimpleIoc builds the chart pages. The pages are rebuilt when
 * the container size, the orientation or the theme changes, and when a measured-charts message
 * comes from the preview source. OnAppearing registers the messenger handlers and the view-model
 * PropertyChanged handler, and OnDisappearing removes them, so they run only while the page is
 * shown. A section picked in the song map or asked for by message is shown either by selecting a
 * carousel page (paging layout) or by sending a scroll message. View-model progress drives the
 * animation bar, and the rehearsal-mix flag drives the add-to-setlist button margin.
 */
using ChartBuilder.XForms.Messages;
using ChartBuilder.XForms.ViewModels;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalaSoft.MvvmLight.Ioc;
using System.Collections.Generic;
using System;
using System.Linq;
using ChartBuilder.Core;
using Thickness = Xamarin.Forms.Thickness;
using AppResources = ChartBuilder.Core.Resources.AppResources;
using ChartBuilder.Core.Messages;
using ChartBuilder.XForms.Views;
using ChartBuilder.XForms.Utility;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.Core.Enum;
using Xamarin.Essentials;

namespace ChartBuilder.XForms.Pages
{
    [QueryProperty(nameof(ChartID), nameof(ChartID))]
    [QueryProperty(nameof(Version), nameof(Version))]
    [QueryProperty(nameof(ContentType), nameof(ContentType))]
    [QueryProperty(nameof(IsPlaceholder), nameof(IsPlaceholder))]
    [QueryProperty(nameof(PlaceholderAlbumUrl), nameof(PlaceholderAlbumUrl))]
    [QueryProperty(nameof(PlaceholderSongID), nameof(PlaceholderSongID))]
    [QueryProperty(nameof(IsSetlistBuilder), nameof(IsSetlistBuilder))]
    [QueryProperty(nameof(IsSongContentBlocked), nameof(IsSongContentBlocked))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChartPreviewPage : MvvmContentPage
    {
        public override bool AddTabBarPadding { get; } = false;

        static public Thickness RMIX_PHONE_PADDING = new Thickness(0, 0, 0, 146);
        static public Thickness RMIX_TABLET_PADDING = new Thickness(0,0,0, 118);
        /// <summary>
        /// Margin for the add-to-setlist button while the rehearsal-mix player is shown, as left,
        /// top, right, bottom.
        /// </summary>
        static public Thickness ADD_TO_SETLIST_PADDING = new Thickness(16, 16, 16, 24);

        public ChartPreviewPage()
        {
            // GetInstanceWithoutCaching creates a new instance on each call, so every page
            // instance gets its own view-model state.
            ViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<IChartPreviewViewModel>();
            InitializeComponent();
            
            // OnAppearing removes and re-adds this same handler, so it stays attached only once
            // even after this first subscription.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        /// <summary>
        /// Section width used by the last page build; SetChartPages compares it with
        /// FormsApp.SectionWidth to decide whether the chart must be measured again.
        /// </summary>
        double _lastRenderSectionWidth;
        /// <summary>
        /// Disposes every PagedChartPageView in the carousel, then the popup menus and the
        /// rehearsal-mix view, and then the base page.
        /// </summary>
        protected override void Disposing()
        {
            if (_carouselView != null)
            {
                var chartPages = _carouselView.Children.OfType<PagedChartPageView>().ToList();
                foreach (var page in chartPages)
                {
                    page.Dispose();
                }
            }

            _popupMenusView.Disposing();
            _rehearsalMixView.Dispose();
            base.Disposing();
        }

        #region Properties

        /// <summary>
        /// Shell calls these setters with string values, booleans included, and each one is stored
        /// as a navigation argument under its property name; none has a getter.
        /// </summary>
        public string ChartID { set { AddNavigationArg(nameof(ChartID), value); } }
        public string Version { set { AddNavigationArg(nameof(Version), value); } }
        public string ContentType { set { AddNavigationArg(nameof(ContentType), value); } }
        public string IsPlaceholder { set { AddNavigationArg(nameof(IsPlaceholder), value); } }
        public string PlaceholderAlbumUrl { set { AddNavigationArg(nameof(PlaceholderAlbumUrl), value); } }
        public string PlaceholderSongID { set { AddNavigationArg(nameof(PlaceholderSongID), value); } }
        public string IsSetlistBuilder { set { AddNavigationArg(nameof(IsSetlistBuilder), value); } }
        public string IsSongContentBlocked { set { AddNavigationArg(nameof(IsSongContentBlocked), value); } }

        public double PopupWidth => (Device.Idiom == TargetIdiom.Phone) ? DeviceDisplay.MainDisplayInfo.Width : 408;

        /// <summary>
        /// True while OnPageOrientationUpdated is rebuilding the pages, so
        /// ChartContainer_SizeChanged skips its own rebuild during that time.
        /// </summary>
        bool _pageOrientationUpdated;

        public IChartPreviewViewModel ViewModel
        {
            get => (IChartPreviewViewModel)base.ViewModel;
            set
            {
                // Returns early for the same instance, so no PropertyChanged is raised.
                if (Equals(ViewModel, value)) return;
                base.ViewModel = value;
                OnPropertyChanged();
            }
        }

        #endregion Properties

        #region Page Life Cycle

        /// <summary>
        /// Shows the busy overlay only if the view model was not already busy, so a busy state set
        /// by another operation is neither replaced nor cleared here.
        /// </summary>
        public override async void OnPageOrientationUpdated()
        {
            base.OnPageOrientationUpdated();
            _pageOrientationUpdated = true;

            // The cast requires the concrete ChartPreviewViewModel; any other
            // IChartPreviewViewModel would throw InvalidCastException here.
            var vm = (ChartPreviewViewModel)ViewModel;
            bool alreadyBusy = vm.IsBusy;
            if (!alreadyBusy)
            {
                vm.IsBusy = true;
                vm.BusyProgress = 100;
                vm.BusyMessage = AppResources.PreparingChartsText;
            }

            await UpdateZoomAndChartPages();

            if (!alreadyBusy)
            {
                vm.IsBusy = false;
                vm.BusyProgress = 0;
                vm.BusyMessage = null;
            }

            _pageOrientationUpdated = false;
        }

        protected override void OnAppearing()
        {
            // API-failure notices are turned off while this page is shown; OnDisappearing turns
            // them back on.
            App.NotifyUserOnApiFailure = false;
            base.OnAppearing();

            FormsApp.SetCurrentChart(ViewModel.Chart);
            ViewModel.UpdateActiveChart(true);

            // Records the current width, so a rebuild soon after appearing measures again only if
            // the width changes later.
            _lastRenderSectionWidth = FormsApp.SectionWidth;
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            App.Messenger.Register<ScreenCaptureDetectedMessage>(this, OnScreenCaptureDetected);
            App.Messenger.Register<MeasuredChartsUpdatedMessage>(this, HandleMeasuredChartsUpdated);
            App.Messenger.Register<ActivateSongSectionRequestMessage>(this, HandleActivateSongSectionRequest);
            App.Messenger.Register<ApplicationThemeChangedMessage>(this, HandleApplicationThemeChanged);
        }

        protected override void OnDisappearing()
        {
            App.NotifyUserOnApiFailure = true;
            ViewModel.IsPopoverMenuOpen = false;
            ViewModel.UpdateActiveChart(false);

            App.Messenger.Unregister<ScreenCaptureDetectedMessage>(this, OnScreenCaptureDetected);
            App.Messenger.Unregister<MeasuredChartsUpdatedMessage>(this, HandleMeasuredChartsUpdated);
            App.Messenger.Unregister<ActivateSongSectionRequestMessage>(this, HandleActivateSongSectionRequest);
            App.Messenger.Unregister<ApplicationThemeChangedMessage>(this, HandleApplicationThemeChanged);
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        #endregion Page Life Cycle

        private async void OnScreenCaptureDetected(ScreenCaptureDetectedMessage message)
        {
            IUserScreenCaptureNotifier notifier = SimpleIoc.Default.GetInstance<IUserScreenCaptureNotifier>();
            await notifier.NotifyUserOfScreenCaptureAsync(ViewModel.Chart, message.CaptureType);
        }

        private void HandleMeasuredChartsUpdated(MeasuredChartsUpdatedMessage message)
        {
            // Only messages from the ChartPreview source rebuild the pages; the returned Task is
            // not awaited.
            if (message.Source != MeasuredChartUpdatedMessageSource.ChartPreview) return;
            SetChartPages(message.ShowProgress);
        }

        private void SongMap_OnSectionSelected(object sender, Core.Domain.Section section)
        {
            // Section taps are ignored while the rehearsal-mix player is shown.
            if(!ViewModel.ShowRehearsalMixPlayer) ScrollToSection(section);
        }

        private void HandleActivateSongSectionRequest(ActivateSongSectionRequestMessage message)
        {
            var sectionList = ViewModel.ChartPages.SectionList();
            if (sectionList?.Any() ?? false)
            {
                // Falls back to the first section when the message's ID matches none in the list.
                FormsMeasuredSection sectionToActivate =
                    message.ResolveSectionIDToActivate(sectionList) ?? sectionList.First();
                ScrollToSection(sectionToActivate);
            }
        }

        private void HandleApplicationThemeChanged(ApplicationThemeChangedMessage obj)
        {
            SetChartPages(false);
        }

        private void ScrollToSection(Core.Domain.Section section)
        {
            if (section == null) return;
            _songMap.ScrollToSection(section.ID, section.SetlistSongSectionID);

            // In paging layout the page that holds the section, on its left or right side, is
            // found among the current chart's pages, and its index in the full ChartPages list is
            // selected on the main thread. Other layouts send a scroll message instead.
            if (FormsApp.ChartCustomizations.ChartLayout.Type == ChartLayout.Paging)
            {
                List<PagedChartPage> chartPages = ViewModel.ChartPages
                        .OfType<PagedChartPage>()
                        .Where(p => p.ChartID == ViewModel.MeasuredChart.ID)
                        .ToList();

                if (chartPages != null && chartPages.Count > 0)
                {
                    var selectedChart = chartPages.FirstOrDefault(p => p.LeftSections.Any(r => r.ID == section.ID) ||
                                                                       p.RightSections.Any(r => r.ID == section.ID));
                    if (selectedChart != null)
                    {
                        var selectedIndex = ViewModel.ChartPages.IndexOf(selectedChart);
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _carouselView.SelectedIndex = selectedIndex;
                        });
                    }
                }
            }
            else
            {
                // Scroll the page
                Core.App.Messenger.Send(new ScrollToSectionMessage(ViewModel.MeasuredChart.ID, 0, section.ID,
                    section.SetlistSongSectionID));
            }
        }

        private async void ChartContainer_SizeChanged(object sender, EventArgs e)
        {
            // Orientation changes also resize the container; that rebuild is left to
            // OnPageOrientationUpdated.
            if (_pageOrientationUpdated) return;
            await UpdateZoomAndChartPages();
        }

        private async Task UpdateZoomAndChartPages()
        {
            // A change to chart customizations that is being applied re-renders the chart itself,
            // so this call does nothing.
            if (FormsApp.ChartCustomizations?.ApplyingChanges ?? false)
            {
                App.Logger().Trace("Ignoring re-render chart, because change in chart customizations will do it.");
                return;
            }

            // A missing or placeholder measured chart gets no pages.
            if (ViewModel.MeasuredChart?.IsPlaceholder ?? true)
            {
                return;
            }

            // The container height is read only after this 300 ms wait, and every size change
            // still starts its own delayed build.
            await Task.Delay(300);
            await SetChartPages(false);
        }

        /// <summary>
        /// Builds the pages for the chart container's height; the chart is measured again first
        /// when the section width changed since the last build.
        /// </summary>
        private Task SetChartPages(bool showProgress)
        {
            // For example, a last width of 400 and a current width of 420 give measureChart true
            // and store 420; the next call at 420 does not measure again.
            var measureChart = _lastRenderSectionWidth != FormsApp.SectionWidth;
            _lastRenderSectionWidth = FormsApp.SectionWidth;
            return ViewModel.SetChartPages(_chartContainer.Height, measureChart, showProgress);
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vm = (ChartPreviewViewModel)ViewModel;
            if (e.PropertyName == nameof(vm.BusyProgress))
            {
                // BusyProgress runs from 0 to 100 and is scaled to the bar's 0 to 1 range, so 50
                // animates to 0.5 over 1000 ms.
                _animationView.ProgressTo((double)vm.BusyProgress / 100, 1000, Easing.Linear);
            }
            else if (e.PropertyName == nameof(vm.ShowRehearsalMixPlayer))
            {
                UpdateBannerMargins();
            }
        }

        /// <summary>
        /// A change in banner height moves the add-to-setlist button, so its margin is computed
        /// again.
        /// </summary>
        private void BannerStack_SizeChanged(object sender, EventArgs e) => UpdateBannerMargins();

        private void UpdateBannerMargins()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // With the player shown the fixed margin is used; otherwise the bottom margin
                // clears the banner, so a banner 60 high gives 65. The margin is set on the main
                // thread.
                _addToSetlistButton.Margin = (ViewModel.ShowRehearsalMixPlayer) ?
                    ADD_TO_SETLIST_PADDING : new Thickness(16, 16, 16, _bannerStack.Height + 5);
                
            });
        }
    }
}

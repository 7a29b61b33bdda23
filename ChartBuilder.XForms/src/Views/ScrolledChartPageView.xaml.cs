/*
 * Scrolls a chart page's list of sections when messenger messages or playback sync call for it.
 * The constructor registers two message handlers and reads the sync service and the platform. When
 * the binding context becomes a chart page, the view hooks that page's Disposed event, which
 * unregisters both handlers. It then scrolls to and highlights the playing section if sync is
 * active for that song. Every scroll goes through ScrollToSection, which uses the list view on
 * Android and the collection view elsewhere, as chosen by _isAndroid.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.Utility;
using ChartBuilder.XForms.Utility;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScrolledChartPageView : ContentView
    {
        #region Private Fields

        /// <summary>
        /// Resolved once in the constructor and read by the sync check and the scroll-message
        /// handler, to decide whether to scroll and whether to switch sync off.
        /// </summary>
        private ChartBuilder.Core.Services.IPlaybackSyncService _syncService;
        #endregion

        #region Bindable Properties

        /// <summary>
        /// Defaults to two-way binding, so a value set through ParentContext also flows back to the
        /// bound source.
        /// </summary>
        public static readonly BindableProperty ParentContextProperty = BindableProperty.Create(nameof(ParentContext), typeof(object), typeof(ScrolledChartPageView), defaultBindingMode: BindingMode.TwoWay);

        #endregion

        #region Properties

        #region _chartPage

        private ChartBuilder.XForms.Utility.ScrolledChartPage _chartPageValue = default;
        /// <summary>
        /// Holds the binding context only when it is a ScrolledChartPage; any other BaseChartPage
        /// leaves it null, and the handlers then either return early or find no section.
        /// </summary>
        private ChartBuilder.XForms.Utility.ScrolledChartPage _chartPage
        {
            get => this._chartPageValue;
            set
            {
                // Equals guard keeps PropertyChanged from firing when the same page is assigned
                // again.
                if (Equals(this._chartPageValue, value))
                    return;
                this._chartPageValue = value;
                this.OnPropertyChanged(nameof(_chartPage));
            }
        }

        #endregion

        #region _isAndroid

        private bool _isAndroidValue = false;
        /// <summary>
        /// Chooses which of the two section views every scroll, index read and visibility check
        /// uses.
        /// </summary>
        private bool _isAndroid
        {
            get => this._isAndroidValue;
            set
            {
                if (this._isAndroidValue == value)
                    return;
                this._isAndroidValue = value;
                this.OnPropertyChanged(nameof(_isAndroid));
            }
        }

        #endregion

        public object ParentContext
        {
            get => GetValue(ParentContextProperty);
            set
            {
                if (Equals(ParentContext, value))
                    return;
                SetValue(ParentContextProperty, value);
                OnPropertyChanged(nameof(ParentContext));
            }
        }

        #endregion

        public ScrolledChartPageView()
        {
            InitializeComponent();

            // Listen for NavigationDeviceChartActionRequestMessage
            Core.App.Messenger.Register<NavigationDeviceChartActionRequestMessage>(this, HandleNavigationDeviceChartActionRequestMessage);

            // Listen for chart scroll to section events
            Core.App.Messenger.Register<ScrollToSectionMessage>(this, HandleScrollToSectionMessage);

            // Must be set before OnBindingContextChanged runs, since that calls
            // CheckShouldScrollForPlaybackSync, which reads it.
            _syncService = SimpleIoc.Default.GetInstance<IPlaybackSyncService>();

            _isAndroid = Device.RuntimePlatform == Device.Android;
        }

        #region Super/Override/SetProperty


        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (this.BindingContext is ChartBuilder.XForms.Utility.BaseChartPage chartPage)
            {
                _chartPage = chartPage as ChartBuilder.XForms.Utility.ScrolledChartPage;

                // A handler is added each time the binding context becomes a page;
                // ChartPage_Disposed removes it from the page that raised the event.
                chartPage.Disposed += ChartPage_Disposed;


                CheckShouldScrollForPlaybackSync();
            }
        }
        #endregion

        private void ChartPage_Disposed(object sender, EventArgs e)
        {
            // Unhooks from the sending page and then unregisters both messenger handlers that the
            // constructor registered.
            if(sender is ChartBuilder.XForms.Utility.BaseChartPage page)
            {
                page.Disposed -= ChartPage_Disposed;
            }

            Core.App.Logger().Trace("Page is closing - no longer need to listen to messages.");
            // Unregister from NavigationDeviceChartActionRequestMessage
            Core.App.Messenger.Unregister<NavigationDeviceChartActionRequestMessage>(this, HandleNavigationDeviceChartActionRequestMessage);
            // Unregister from ScrollToSectionMessage
            Core.App.Messenger.Unregister<ScrollToSectionMessage>(this, HandleScrollToSectionMessage);
        }

        /// <summary>
        /// Acts only while sync is active and this page's setlist song is the one playing. A
        /// setlist section ID of 0 means none, so the song section ID is used instead; for example,
        /// setlist section 0 and song section 12 looks up the section whose ID is 12.
        /// </summary>
        private void CheckShouldScrollForPlaybackSync()
        {
            if (_syncService.IsActive && (_chartPage?.SetlistSongID == _syncService.PlaybackSetlistSongID))
            {
                int sectionID = _syncService.PlaybackSetlistSongSectionID != 0
                    ? _syncService.PlaybackSetlistSongSectionID
                    : _syncService.PlaybackSongSectionID;

                // A null ScrollSections or no match yields null, which both ScrollToSection and
                // UpdateHighlightedSection ignore.
                FormsMeasuredSection section = _chartPage.ScrollSections?.FirstOrDefault(s => s.ID == sectionID);
                ScrollToSection(section);

                UpdateHighlightedSection(section);
            }
        }

        private void HandleScrollToSectionMessage(ScrollToSectionMessage message)
        {
            // The handler returns only when both the chart ID and the setlist song ID differ from
            // the page's, so a message that matches either one is handled.
            if (_chartPage == null ||
                (message.ChartID != _chartPage.ChartID && message.SetlistSongID != _chartPage.SetlistSongID))
            {
                return;
            }

            // If already syncing playback, stop, because this could be a manual scroll
            if(_syncService.IsActive && !message.FromPlaybackSync)
            {
                // Only messages that did not come from playback sync switch sync off; sync-driven
                // scrolls leave it running.
                _syncService.TogglePlaybackSync(false, false);
            }

            FormsMeasuredSection section = null;
            if (_chartPage.ScrollSections != null)
            {
                // A nonzero setlist section ID is matched first; if that finds nothing, the song
                // section ID is tried.
                if(message.SetlistSongSectionID != 0)
                    section = _chartPage.ScrollSections.FirstOrDefault(s => s.SetlistSongSectionID == message.SetlistSongSectionID);

                if(section == null)
                    section = _chartPage.ScrollSections.FirstOrDefault(s => s.ID == message.SongSectionID);
            }

            Core.App.Logger().Trace($"Scrolled Message: go to chart ID: {message.ChartID} Section: {message.SongSectionID}. Found Section[{section != null}]");
            ScrollToSection(section);
        }

        private void HandleNavigationDeviceChartActionRequestMessage(NavigationDeviceChartActionRequestMessage message)
        {
            // Returns only when both views are null; if just one exists, execution continues.
            if (_sectionCollectionView == null && _sectionListView == null)
            {
                return;
            }

            // Make sure item tracking is on
            if (_sectionCollectionView.IsItemTrackingEnabled)
            {
                try
                {
                    // Handles the message only for the chart whose ChartID equals the current
                    // chart's ChartLanguageID, and only in horizontal layout.
                    if (_chartPage?.ChartID == FormsApp.CurrentChart?.ChartLanguageID && FormsApp.ChartCustomizations.ChartLayout.Type == Core.Enum.ChartLayout.Horizontal)
                    {
                        // Check that it is next or prev action
                        if (message.Action == Core.Enum.NavigationDeviceAction.PageNext || message.Action == Core.Enum.NavigationDeviceAction.PagePrevious)
                        {
                            bool isForward = message.Action == Core.Enum.NavigationDeviceAction.PageNext;

                            int scrollIndex = _isAndroid
                                ? _sectionListView.FirstVisibleIndex
                                : _sectionCollectionView.FirstVisibleIndex;

                            // Going back from a partly hidden first item, the index is raised by
                            // one so the step back lands on that item itself. For example, first
                            // visible index 3 partly hidden gives 4, then 3; if it is fully shown,
                            // the result is 2.
                            if (!isForward)
                            {
                                if (_isAndroid ? !_sectionListView.FirstVisibleIndexCompletelyVisible
                                    : !_sectionCollectionView.FirstVisibleIndexCompletelyVisible)
                                {
                                    scrollIndex += 1;
                                }
                            }

                            // Upper bound is the item count of the active view's ItemsSource minus
                            // one.
                            int maximumScrollIndex = ((IList)(_isAndroid
                                ? _sectionListView.ItemsSource
                                : _sectionCollectionView.ItemsSource))
                                .Count - 1;

                            // Get the index of the section we want to scroll to
                            int toIndex = isForward
                                ? scrollIndex + 1
                                : scrollIndex - 1;

                            // Don't scroll past bounds
                            toIndex = toIndex < 0
                                ? 0
                                : toIndex;

                            // With 10 items the maximum is 9, so a forward step from index 9 gives
                            // 10 and is clamped back to 9.
                            toIndex = toIndex > maximumScrollIndex
                                ? maximumScrollIndex
                                : toIndex;

                            // The clamped position in the view's items is applied directly to
                            // ScrollSections.
                            FormsMeasuredSection section = _chartPage.ScrollSections[toIndex];

                            ScrollToSection(section);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are logged here rather than leaving the messenger callback.
                    Core.App.Logger().Error(e, "something went wrong on scrolled chart page listnening to navigation device message");
                }
            }
        }

        private void ScrollToSection(FormsMeasuredSection section)
        {
            // A null section does nothing; otherwise the scroll is posted to the main thread,
            // where view operations run.
            if (section != null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (_isAndroid)
                    {
                        this._sectionListView.ScrollTo(section, ScrollToPosition.Start, true);

                        // ConfigureAwait(true) keeps the continuation on the main thread, so the
                        // second, unanimated ScrollTo to the same section runs there 500 ms after
                        // the animated one.
                        await Task.Delay(500).ConfigureAwait(true);

                        this._sectionListView.ScrollTo(section, ScrollToPosition.Start, false);
                    }
                    else
                    {
                        // Passes null for the group argument.
                        this._sectionCollectionView.ScrollTo(section, null, ScrollToPosition.Start, true);
                    }
                });
            }
        }

        private void UpdateHighlightedSection(FormsMeasuredSection highlightedSection)
        {
            if (highlightedSection != null)
            {
                if (_chartPage != null)
                {
                    // Every entry in Sections, not ScrollSections, receives the highlighted
                    // section's ID, with null as the second argument.
                    foreach (var formsSection in _chartPage.Sections)
                    {
                        formsSection.UpdateHighlightedSection(highlightedSection.ID, null);
                    }
                }
            }
        }
    }
}

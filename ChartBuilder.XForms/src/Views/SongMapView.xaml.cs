/*
 * Shows a chart held in a bindable property, scrolls to a chosen section and passes section taps
 * on to listeners. Scrolling is posted to the main thread. The target is found among the stack
 * layout's children by the FormsMeasuredSection bound to each, trying the setlist section ID
 * before the song section ID. Scroll errors are logged, not thrown.
 */
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.Utility;
using System;
using System.Linq;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public partial class SongMapView : ContentView
    {
        /// <summary>
        /// Starts with an empty handler, so raising it never meets a null delegate even with no
        /// subscribers.
        /// </summary>
        public event EventHandler<Section> SectionTapped = delegate { };

        public FormsMeasuredChart Chart
        {
            get => (FormsMeasuredChart)GetValue(ChartProperty);
            set
            {
                // Skips an unchanged chart, so no needless change notification is raised.
                if (Equals(Chart, value))
                    return;

                SetValue(ChartProperty, value);
                OnPropertyChanged();
            }
        }

        public SongMapView()
        {
            InitializeComponent();
        }

        public static readonly BindableProperty ChartProperty = BindableProperty.Create(
            propertyName: nameof(Chart),
            returnType: typeof(FormsMeasuredChart),
            declaringType: typeof(SongMapView),
            defaultValue: default(FormsMeasuredChart));

        public void ScrollToSection(int songSectionID, int setlistSongSectionID)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    App.Logger().Trace($"Scrolling song map to Section: {songSectionID}");

                    var sectionView = default(View);

                    // An ID of 0 means no setlist section was given, so the song section ID is
                    // used; for example (5, 0) matches only a section whose ID is 5.
                    if(setlistSongSectionID != 0)
                        sectionView = _stackLayout.Children.FirstOrDefault(v => v.BindingContext is FormsMeasuredSection fms && fms.SetlistSongSectionID == setlistSongSectionID);

                    if(sectionView == null)
                        sectionView = _stackLayout.Children.FirstOrDefault(v => v.BindingContext is FormsMeasuredSection fms && fms.ID == songSectionID);

                    // When no child matches either ID, nothing scrolls.
                    if(sectionView != null)
                        await _scrollView.ScrollToElementIfNotVisible(sectionView, ScrollToPosition.Start, true);
                }
                catch (Exception e)
                {
                    App.Logger().Error(e, $"Error scrolling song map to Section: {songSectionID}");
                }
            });
        }

        public void ScrollToStart()
        {
            // Jumps to the top without animation.
            Device.BeginInvokeOnMainThread(async () =>
                await _scrollView.ScrollToAsync(0, 0, false));
        }

        private void OnSectionSelected(object sender, Section e)
        {
            SectionTapped?.Invoke(sender, e);
        }
    }
}

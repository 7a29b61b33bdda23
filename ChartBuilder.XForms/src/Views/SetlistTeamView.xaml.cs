/*
 * Wraps a collection view, re-raising its scroll offsets as a plain Scrolled event for listeners
 * and letting callers jump back to the first item.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetlistTeamView : ContentView
    {
        public event EventHandler<ScrolledEventArgs> Scrolled;
        public SetlistTeamView()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates _teamCollectionView.
            _teamCollectionView.Scrolled += TeamCollectionView_Scrolled;
        }

        public void ScrollToTop()
        {
            // Group index -1 targets item 0 without grouping; the jump is not animated.
            _teamCollectionView.ScrollTo(0, -1, ScrollToPosition.MakeVisible, false);
        }

        private void TeamCollectionView_Scrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            // Passes the collection view as sender, not this view.
            Scrolled?.Invoke(sender, new ScrolledEventArgs(e.HorizontalOffset, e.VerticalOffset));
        }
        /// <summary>
        /// Each read builds a new dictionary, so changes made to it are lost.
        /// </summary>
        public Dictionary<string, string> ImageColorMap => new Dictionary<string, string>
        {
            { "5D6CE7", "147EFB" }
        };
    }
}

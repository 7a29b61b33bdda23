using ChartBuilder.XForms.ViewModels;
using FFImageLoading.Forms;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;

namespace ChartBuilder.XForms.Views
{
    public partial class ArrangementsView : Grid
    {
        public ArrangementsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This smells funny but for some reason the last template in bindablelayout
        /// keeps getting gestures removed from it so we need to reattach the gestures
        /// on the next template, so we have to override entire template reattaching gestures every time
        /// </summary>
        /// <param name="stackLayout"></param>
        private void SetTappedGestureForSaveArrangement(StackLayout stackLayout)
        {
            try
            {
                var spinnerIndex = 0;
                View layout = null;
                for (int i = stackLayout.Children.Count - 1; i >= 0; i--)
                {
                    var child = stackLayout.Children[i];

                    if (child.BindingContext is ArrangementOptionViewModel && layout == null)
                    {
                        layout = child;
                    }
                    else
                    if (spinnerIndex == 0 && child is CachedImage && layout != null)
                    {
                        spinnerIndex = i;
                        break;
                    }
                }

                if (layout == null)
                    return;

                var pancakeSubView = ((PancakeView)((Grid)layout).Children[0]);
                var cloudButton = (CachedImage)((Grid)pancakeSubView.Content).Children[2];

                if (cloudButton.IsVisible && cloudButton.GestureRecognizers.Count == 0)
                {
                    var gestures = ((CachedImage)stackLayout.Children[spinnerIndex + 2]).GestureRecognizers;
                    cloudButton.GestureRecognizers.Add(gestures[gestures.Count - 1]);
                }
            }
            catch (Exception exc)
            {
                Trackers.Analytics.TrackError(exc);
            }
        }
    }
}

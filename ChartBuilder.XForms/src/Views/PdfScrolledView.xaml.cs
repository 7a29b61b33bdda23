/*
 * Hosts scrolled PDF pages and sets their zoom limits to suit the current view size. The view's
 * own binding context is taken as the page model, and its parent's binding context as the chart
 * view model. When the size changes, zoom bounds are worked out from the first page's aspect ratio
 * and applied to the zoom control for the platform. Left and right swipes are passed to the chart
 * view model as page navigation.
 */
using System;
using System.Linq;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ChartBuilder.XForms.Utility;
using ChartBuilder.XForms.ViewModels;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfScrolledView : ContentView
    {
        #region Fields

        ScrolledPdfPage _scrolledPdfPage;
        IChartViewModel _parentChartViewModel;
        #endregion

        #region Property

        ScrolledPdfPage _viewModel
        {
            get => _scrolledPdfPage;
            set
            {
                // Property change is raised only when the value actually differs.
                if (Equals(_scrolledPdfPage, value))
                    return;

                _scrolledPdfPage = value;
                OnPropertyChanged();
            }
        }

        IChartViewModel _chartViewModel
        {
            get => _parentChartViewModel;
            set
            {
                if (Equals(_parentChartViewModel, value))
                    return;

                _parentChartViewModel = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Costructor

        public PdfScrolledView()
        {
            InitializeComponent();
        }

        #endregion

        #region Override Methods

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A binding context of any other type leaves this null, so the size handler returns
            // early.
            _viewModel = BindingContext as ScrolledPdfPage;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // Reads the parent's binding context, not this view's; null when there is no parent or
            // the type does not match.
            _chartViewModel = Parent?.BindingContext as IChartViewModel;
        }
        #endregion

        private void PdfScrolledView_SizeChanged(object sender, EventArgs e)
        {
            if (_scrollView == null && _zoomView == null)
                return;

            var firstPdfPageView = _viewModel?.PdfViewModels?.FirstOrDefault();

            if (firstPdfPageView == null)
                return;

            double contentViewWidth = Width;

            // AspectRatio acts as height over width, so this is the page height when fitted to
            // full width.
            double contentViewHeight = contentViewWidth * firstPdfPageView.AspectRatio;
            double pageHeight = Math.Min(contentViewHeight, Height);
            // Example: Width 400, ratio 1.5, Height 500 gives page height 600, fitted height 500
            // and min zoom about 0.83; a Height of 800 gives min zoom 1.
            double minZoom = pageHeight / contentViewHeight;

            // Allows zooming to five times the fitted height, and never below 1. With the numbers
            // above, max is 2500 / 600, about 4.17.
            double maxZoomedPageHeight = Math.Max(contentViewHeight, pageHeight * 5);
            double maxZoom = maxZoomedPageHeight / contentViewHeight;

            // iOS zooms through the scroll view; other platforms use the zoom view.
            if (Device.RuntimePlatform == Device.iOS)
            {
                _scrollView.MinimumZoomScale = (float)minZoom;
                _scrollView.MaximumZoomScale = (float)maxZoom;
            }
            else
            {
                _zoomView.MinimumZoomScale = (float)minZoom;
                _zoomView.MaximumZoomScale = (float)maxZoom;
            }
        }

        void ZoomView_SwipedLeft()
        {
            // Does nothing if no chart view model was found on the parent.
            _chartViewModel?.GoToNextPage();
        }

        void ZoomView_SwipedRight()
        {
            _chartViewModel?.GoToPreviousPage();
        }
    }
}

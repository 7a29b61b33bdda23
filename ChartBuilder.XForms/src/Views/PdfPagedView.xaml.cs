/*
 * Turns left and right swipes into page navigation on a chart view model taken from the parent's
 * binding context, and exposes a two-way bindable content height. The height starts at the main
 * page's height. The view model is only picked up once the view gets a parent, so swipes before
 * then do nothing.
 */
using ChartBuilder.XForms.Utility;
using ChartBuilder.XForms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PdfPagedView : ContentView
    {
        #region Private Fields

        private IChartViewModel _chartViewModel;

        #endregion

        #region Properties

        /// <summary>
        /// The 578.60 default is replaced by the constructor; TwoWay lets a bound source receive
        /// changes.
        /// </summary>
        public static readonly BindableProperty ContentHeightProperty =
            BindableProperty.Create(nameof(ContentHeight), typeof(double), typeof(PdfPagedView), 578.60, BindingMode.TwoWay);

        public double ContentHeight
        {
            get => (double)GetValue(ContentHeightProperty);
            set
            {
                // Equal values return early, so no redundant change notification is raised.
                if (ContentHeight == value)
                    return;

                SetValue(ContentHeightProperty, value);
                OnPropertyChanged();
            }
        }
        #endregion

        #region Constructor

        public PdfPagedView()
        {
            InitializeComponent();

            // Sizes the content to the main page's height at construction time.
            ContentHeight = Application.Current.MainPage.Height;
        }
        #endregion

        #region Overrides

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Reread on each parent change; it becomes null if there is no parent or its context
            // isn't an IChartViewModel.
            _chartViewModel = Parent?.BindingContext as IChartViewModel;
        }
        #endregion

        #region Event Handler


        /// <summary>
        /// A left swipe moves to the next page and a right swipe to the previous one.
        /// </summary>
        private void ZoomView_SwipedLeft()
        {
            _chartViewModel?.GoToNextPage();
        }

        private void ZoomView_SwipedRight()
        {
            _chartViewModel?.GoToPreviousPage();
        }
        #endregion
    }
}

/*
 * Receives the start time, end time, editing flag and delete flag as Shell query parameters and
 * passes each raw string to AddNavigationArg under its own name. Each page gets its own freshly
 * resolved IServiceTimeDetailsViewModel.
 */
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;

namespace ChartBuilder.XForms.Pages
{
    [Xamarin.Forms.QueryProperty(nameof(StartTime), nameof(StartTime))]
    [Xamarin.Forms.QueryProperty(nameof(EndTime), nameof(EndTime))]
    [Xamarin.Forms.QueryProperty(nameof(IsEditing), nameof(IsEditing))]
    [Xamarin.Forms.QueryProperty(nameof(CanDelete), nameof(CanDelete))]
    public partial class ServiceTimeDetailsPage
    {
        public ServiceTimeDetailsPage()
        {
            // GetInstanceWithoutCaching creates a new instance and keeps no reference to it, so
            // reopening the page never reuses an earlier slot's view model.
            ViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<IServiceTimeDetailsViewModel>();

            InitializeComponent();
        }

        /// <summary>
        /// These properties are write-only because Shell sets them from the query string, so every
        /// value arrives as text, even the two flags.
        /// </summary>
        public string StartTime
        {
            set => AddNavigationArg(nameof(StartTime), value);
        }

        public string EndTime
        {
            set => AddNavigationArg(nameof(EndTime), value);
        }

        public string IsEditing
        {
            set => AddNavigationArg(nameof(IsEditing), value);
        }

        public string CanDelete
        {
            set => AddNavigationArg(nameof(CanDelete), value);
        }
    }
}

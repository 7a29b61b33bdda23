/*
 * Resolves the help-and-support view model from the default container, passes any routed Issue
 * query value to AddNavigationArg, and empties the support entry whenever the page appears.
 */
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Pages
{
    [QueryProperty(nameof(Issue), nameof(Issue))]
    public partial class HelpAndSupportPage : MvvmContentPage
    {
        public HelpAndSupportPage()
        {
            ViewModel = SimpleIoc.Default.GetInstance<IFormsHelpAndSupportViewModel>();
            InitializeComponent();
        }

        public string Issue
        {
            set
            {
                AddNavigationArg(nameof(Issue), value);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so text typed during an earlier visit is cleared.
            _supportEntry.EntryText = string.Empty;
        }
    }
}

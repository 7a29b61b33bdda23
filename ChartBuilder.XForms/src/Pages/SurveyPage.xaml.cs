/*
 * Lets the user choose between an individual and a team account, with the other account fields
 * arriving as Shell query parameters. The view model is resolved from the container and used as
 * the binding context. Each button handler records the choice on the view model, swaps the two
 * pill styles so the pressed button looks selected, shows the matching description and reveals the
 * create-account button.
 */
using GalaSoft.MvvmLight.Ioc;
using ChartBuilder.XForms.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ChartBuilder.Core.Resources;

namespace ChartBuilder.XForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [QueryProperty(nameof(FirstName), nameof(FirstName))]
    [QueryProperty(nameof(LastName), nameof(LastName))]
    [QueryProperty(nameof(Email), nameof(Email))]
    [QueryProperty(nameof(Password), nameof(Password))]
    public partial class SurveyPage : MvvmContentPage
    {
        public SurveyPage()
        {
            // GetInstanceWithoutCaching returns a fresh view model each time the page is
            // constructed, not the container's shared instance.
            var viewModel = SimpleIoc.Default.GetInstanceWithoutCaching<IFormsCreateAccountViewModel>();
            ViewModel = viewModel;
            // The binding context is set before InitializeComponent, so XAML bindings resolve
            // against this view model.
            BindingContext = ViewModel;

            InitializeComponent();
        }

        /// <summary>
        /// These setter-only properties take their query keys from their own names and hand each
        /// value to AddNavigationArg under that same key.
        /// </summary>
        public string FirstName { set => AddNavigationArg(nameof(FirstName), value); }
        public string LastName { set => AddNavigationArg(nameof(LastName), value); }
        public string Email { set => AddNavigationArg(nameof(Email), value); }
        public string Password { set => AddNavigationArg(nameof(Password), value); }

        void IndividualButton_Pressed(object sender, EventArgs e)
        {
            ((CreateAccountViewModel)ViewModel).IsIndividual = true;
            // The cast throws if the resolved view model is not a CreateAccountViewModel, and the
            // resource lookups throw if a style key is missing.
            _individualButton.Style = (Style)Application.Current.Resources["PillButtonStyle"];
            _teamButton.Style = (Style)Application.Current.Resources["SecondaryPillButtonStyle"];
            _descriptionLabel.Text = AppResources.IndividualAccountDescriptionText;
            ((CreateAccountViewModel)ViewModel).ShowCreateAccountButton = true;
        }

        void TeamButton_Pressed(object sender, EventArgs e)
        {
            ((CreateAccountViewModel)ViewModel).IsIndividual = false;
            _individualButton.Style = (Style)Application.Current.Resources["SecondaryPillButtonStyle"];
            // This mirrors the individual handler with the two styles reversed, so exactly one
            // button looks selected.
            _teamButton.Style = (Style)Application.Current.Resources["PillButtonStyle"];
            _descriptionLabel.Text = AppResources.TeamAccountDescriptionText;
            ((CreateAccountViewModel)ViewModel).ShowCreateAccountButton = true;
        }
    }
}

/*
 * Prompts the user for a string in a popup and returns it asynchronously. The static helper builds
 * the page, fills its view model with header, initial value, validation and button text, pushes
 * the popup, awaits the view model's result, then pops all popups before returning.
 */
using System.Runtime.CompilerServices;
using System;
using System.Threading.Tasks;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserInputPopupPage : PopupPage
    {
        private IUserInputViewModel _viewModel { get; }
        public UserInputPopupPage()
        {
            InitializeComponent();
            // The resolved view model is also the binding context, so the popup's bindings show
            // the values the helper sets.
            BindingContext = _viewModel = SimpleIoc.Default.GetInstanceWithoutCaching<IUserInputViewModel>();
        }
        public static async Task<string> GetInputFromUser(string headerText, string initialValue, string validationText, string buttonText)
        {
            var page = new UserInputPopupPage();

            page._viewModel.HeaderText = headerText;
            page._viewModel.UserInput = initialValue;
            page._viewModel.ValidationText = validationText;
            page._viewModel.ButtonText = buttonText;

            await PopupNavigation.Instance.PushAsync(page);

            var result = await page._viewModel.GetResultAsync();

            // PopAllAsync removes every open popup, not only this page.
            await PopupNavigation.Instance.PopAllAsync();
            return result;
        }

        protected override bool OnBackgroundClicked()
        {
            // A tap outside the popup goes through the view model's close command before the base
            // handling decides the return value.
            _viewModel.CloseCommand.Execute(this);
            return base.OnBackgroundClicked();
        }
    }
}

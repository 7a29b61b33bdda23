/*
 * Resolves the setlists view model, picks a team-member limit from the screen size, and animates a
 * slide-up menu with a dimmed backdrop whenever the view model's menu-open flag changes. Opening
 * shows the backdrop before it fades in. Closing hides it only after the fade and slide finish.
 * Leaving the page sets the flag false.
 */
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.ViewModels;
using ChartBuilder.XForms.Views;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetlistsPage : MvvmContentPage
    {
        public SetlistsPage()
        {
            // Each page gets a new, uncached view model instance.
            ViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<ISetlistsViewModel>();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            var vm = ViewModel as ISetlistsViewModel;
            // Extra-small screens allow 4 team members, larger ones 6.
            vm.MaxTeamMembers = OnScreenSizeExtension.OnScreenSize(Breakpoint.ExtraSmall) ? 4 : 6;

            InitializeComponent();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            var viewModel = ViewModel as SetlistsViewModel;
            if (viewModel != null)
            {
                viewModel.IsSetlistMenuOpen = false;
            }
        }

        private async void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var viewModel = ViewModel as SetlistsViewModel;
            if (viewModel != null)
            {
                if (e.PropertyName == nameof(viewModel.IsSetlistMenuOpen))
                {
                    uint animationTime = 150;
                    // 500 matches the menu's initial TranslationY in the XAML, so closing returns
                    // it to the same off-screen offset.
                    var hiddenTranslationY = 500;
                    var translationY = viewModel.IsSetlistMenuOpen ? 0 : hiddenTranslationY;

                    if (viewModel.IsSetlistMenuOpen)
                    {
                        // The backdrop must be visible before fading in, or the fade would not be
                        // seen.
                        _backgroundMenuGrid.IsVisible = true;
                    }

                    // The dark theme dims to 0.5 and other themes to 0.3.
                    var visibleOpacity = FormsApp.CurrentTheme == Core.Enum.ApplicationTheme.Dark ? 0.5 : 0.3;
                    var opacity = viewModel.IsSetlistMenuOpen ? visibleOpacity : 0;

                    await Task.WhenAll(
                        _backgroundMenuGrid.FadeTo(opacity, animationTime),
                        _setlistMenu.TranslateTo(0, translationY, animationTime));

                    if (!viewModel.IsSetlistMenuOpen)
                    {
                        // This waits for both animations, so the transparent backdrop stops
                        // covering the list.
                        _backgroundMenuGrid.IsVisible = false;
                    }
                }
            }
        }


        void SetlistMenu_SizeChanged(System.Object sender, System.EventArgs e)
        {
            // The clip tracks the menu's current size so its rounded top corners stay aligned
            // after layout changes.
            _menuClipRectangle.Rect = new Rect { Height = _setlistMenu.Height, Width = _setlistMenu.Width };
        }
    }
}

/*
 * Drives a paged introduction of four image pages. The constructor builds the page list once, and
 * the three commands move a shared zero-based PageNumber forward or back, or leave the flow. The
 * last forward step goes to the login route, while Skip pops the navigation stack instead.
 * InitializeAsync resets to the first page before base initialization, so a reused instance starts
 * over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Resources;
using GalaSoft.MvvmLight.Command;
using Xamarin.Essentials;

namespace ChartBuilder.XForms.ViewModels
{
    public class OnboardingViewModel : FormsViewModel, IOnboardingViewModel
    {
        public OnboardingViewModel(ISystemInfoProvider systemInfo)
        {
            SkipCommand = new RelayCommand(async () => await CloseAsync());
            NextCommand = new RelayCommand(GoToNextPage);
            BackCommand = new RelayCommand(GoToPreviousPage);

            // The order here sets the page order, and each entry's index also picks its
            // background, so entry 0 gets onboardingBackground1.svg.
            var resources = new List<string>
            {
                "onboardingImage1.png",
                "onboardingImage2.png",
                "onboardingImage3.png",
                "onboardingImage4.png"
            };

            Pages = new List<Page>();
            foreach (var imageResource in resources.Select((value, index) => new { value, index }))
            {
                // Image names are prefixed with the device language, e.g. de.onboardingImage2.png.
                // Outside Android the prefixed file is checked for existence, and the name falls
                // back to the en variant when that file is absent.
                string language = ((TokenSystemInfo)systemInfo.BasicSystemInfo).Language;
                if (DeviceInfo.Platform != DevicePlatform.Android)
                {
                    var testPath = Path.Combine(language + "." + imageResource.value);
                    if (!File.Exists(testPath)) language = "en";
                }
                var page = new Page
                {
                    HeaderText = AppResources.ResourceManager.GetString($"OnboardingHeader{imageResource.index + 1}Text"),
                    DetailText = AppResources.ResourceManager.GetString($"OnboardingText{imageResource.index + 1}Text"),
                    ImageSource = language + "." + imageResource.value,
                    BackgroundImageSource = $"onboardingBackground{imageResource.index + 1}.svg"
                };
                Pages.Add(page);
            }
        }

        public ICommand SkipCommand { get; }

        public ICommand NextCommand { get; }

        public ICommand BackCommand { get; }

        public List<Page> Pages { get; }

        public bool ShowBackButton => PageNumber != 0;

        private int _pageNumber;
        public int PageNumber
        {
            get => _pageNumber;
            set
            {
                if (_pageNumber == value) return;

                _pageNumber = value;
                // ShowBackButton derives from PageNumber, so it is announced here as well; without
                // this the back button would keep its old visibility.
                RaisePropertyChanged(nameof(ShowBackButton));
                RaisePropertyChanged(nameof(PageNumber));
            }
        }

        public override Task InitializeAsync(Dictionary<string, string> args)
        {
            PageNumber = 0;

            return base.InitializeAsync(args);
        }

        private async Task CloseAsync()
        {
            await FormsApp.Navigation.GoBackAsync(true);
        }

        private async void GoToNextPage()
        {
            // With four pages the last index is 3: from page 2 this moves to 3, and from 3 it
            // navigates to login instead of advancing.
            if (PageNumber < Pages.Count - 1)
            {
                PageNumber++;
            }
            else
            {
                var route = "///login";
                await FormsApp.Navigation.NavigateToAsync(route, null, false);
            }
        }

        private void GoToPreviousPage()
        {
            PageNumber -= 1;
        }
    }
}

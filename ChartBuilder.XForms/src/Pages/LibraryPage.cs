/*
 * Builds a XAML-compiled library page whose view model comes from the MvvmLight default container
 * before the markup loads.
 */
using System.Runtime.CompilerServices;
using ChartBuilder.Core.Domain;
using ChartBuilder.XForms.ViewModels;
using FFImageLoading.Svg.Forms;
using GalaSoft.MvvmLight.Ioc;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LibraryPage : MvvmContentPage {
        public LibraryPage() {
            // The view model is assigned before InitializeComponent, so it is already in place
            // when the XAML elements are created.
            ViewModel = SimpleIoc.Default.GetInstance<ILibraryViewModel>();
            InitializeComponent();
        }
    }
}

/*
 * Builds the artist browse page, taking its view model from the shared MvvmLight container.
 */
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms.Xaml;

#pragma warning disable CA1416

namespace ChartBuilder.XForms.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ArtistBrowsePage : MvvmContentPage
{
    public ArtistBrowsePage()
	{
        // Assigned before InitializeComponent builds the compiled XAML tree.
        ViewModel = SimpleIoc.Default.GetInstance<IArtistBrowseViewModel>();
		InitializeComponent();
	}
}

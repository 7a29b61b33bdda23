/*
 * Code-behind for the in-app purchase page, whose constructor resolves its view model from the
 * default IoC container before loading the compiled XAML.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.ViewModels;
using ChartBuilder.XForms.Views;
using GalaSoft.MvvmLight.Ioc;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InAppPurchasePage : MvvmContentPage
	{
		public InAppPurchasePage()
		{
			// Assigned before InitializeComponent, so the view model is already set when the XAML
			// loads.
			ViewModel = SimpleIoc.Default.GetInstance<IInAppPurchaseViewModel>();
			InitializeComponent();
		}
	}
}

using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChartSettingsView : ContentView
	{
		#region Public Properties

		public static BindableProperty ChartViewModelProperty = BindableProperty.Create(
							"ChartViewModel",
							typeof(IChartViewModel),
							typeof(ChartSettingsView),
							default(IChartViewModel),
							BindingMode.TwoWay);
		#endregion

		public ChartSettingsView()
		{
			InitializeComponent();
			BindableLayout.SetItemTemplate(_fretList, new DataTemplate(CreateFretButton));
		}

		private object CreateFretButton()
		{
			var fretButton = new ToggleButton
			{
				WidthRequest = 48d
			};
			fretButton.SetBinding(ToggleButton.CommandProperty, new Binding("BindingContext.SelectFretCommand", source: _fretList));
			fretButton.SetBinding(ToggleButton.CommandParameterProperty, new Binding("."));
			fretButton.SetBinding(ToggleButton.IsSelectedProperty, new Binding("IsSelected"));
			fretButton.SetBinding(ToggleButton.TextProperty, new Binding("Value"));
			return fretButton;
		}
	}
}

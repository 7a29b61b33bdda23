/*
 * Settings panel whose tool-size slider is limited to the view model's text tool size range, and
 * which exposes a one-way bindable color-selection command.
 */
using System.Windows.Input;
using ChartBuilder.XForms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AnnotationToolSettingsView : ContentView
	{
		public static readonly BindableProperty SelectColorCommandProperty = BindableProperty.Create(
			nameof(SelectColorCommand), typeof(ICommand), typeof(AnnotationToolSettingsView), null,
			BindingMode.OneWay);

		public AnnotationToolSettingsView()
		{
			InitializeComponent();

			// Maximum is set before Minimum so the slider is never left with Minimum above Maximum
			// if the minimum exceeds the default maximum.
			_toolSizeSlider.Maximum = AnnotationsViewModel.MAX_TEXT_TOOL_SIZE;
			_toolSizeSlider.Minimum = AnnotationsViewModel.MIN_TEXT_TOOL_SIZE;
		}

		public ICommand SelectColorCommand
		{
			get => (ICommand)GetValue(SelectColorCommandProperty);
			set
			{
				// Reassigning the same command returns early, so no redundant PropertyChanged is
				// raised.
				if (Equals(SelectColorCommand, value))
				{
					return;
				}

				SetValue(SelectColorCommandProperty, value);

				OnPropertyChanged();
			}
		}
	}
}

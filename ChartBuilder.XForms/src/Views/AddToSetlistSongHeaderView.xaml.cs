/*
 * A Xamarin.Forms view whose constructor loads its compiled XAML and which exposes a bindable
 * command that a parent can set or bind.
 */
using System.Windows.Input;
using ChartBuilder.Core.Domain;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddToSetlistSongHeaderView : ContentView
	{
		public AddToSetlistSongHeaderView()
		{
			InitializeComponent();
		}

		public ICommand CloseCommand
		{
			get => (ICommand)GetValue(CloseCommandProperty);
			set
			{
				// Equal values return early, so reassigning the same command raises no
				// PropertyChanged.
				if (Equals(CloseCommand, value)) return;
				
				SetValue(CloseCommandProperty, value);
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// No default is given, so the command starts null.
		/// </summary>
		public static BindableProperty CloseCommandProperty = BindableProperty.Create(nameof(CloseCommand),  typeof(ICommand), typeof(AddToSetlistSongHeaderView));
	}
}

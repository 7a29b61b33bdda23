/*
 * Shows an artist page whose view model comes from the IoC container and whose artist ID, name and
 * image URL arrive as Shell query parameters passed to AddNavigationArg. The header height follows
 * the device idiom, and the status bar theme changes while the page is visible.
 */
using System;

using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.ViewModels;

using GalaSoft.MvvmLight.Ioc;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
	[QueryProperty(nameof(ArtistID), nameof(ArtistID))]
	[QueryProperty(nameof(ArtistName), nameof(ArtistName))]
	[QueryProperty(nameof(ArtistImageUrl), nameof(ArtistImageUrl))]
	public partial class ArtistPage : MvvmContentPage
	{
		#region Constant Fields

		private const int HEADER_PHONE_HEIGHT = 132;
		private const int HEADER_TABLET_HEIGHT = 236;

		#endregion

		#region Fields

		private double _headerHeight;

		#endregion

		#region Constructors

		public ArtistPage() : base()
		{
			// GetInstanceWithoutCaching gives each page its own view model instead of a shared
			// instance.
			ViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<IArtistViewModel>();

			// Set before InitializeComponent so the height is in place when the XAML loads.
			HeaderHeight = Device.Idiom == TargetIdiom.Phone ? HEADER_PHONE_HEIGHT : HEADER_TABLET_HEIGHT;

			InitializeComponent();
		}

		#endregion

		#region Properties

		public string ArtistID
		{
			set => AddNavigationArg(nameof(ArtistID), value);
		}

		public string ArtistName
		{
			set => AddNavigationArg(nameof(ArtistName), value);
		}

		public string ArtistImageUrl
		{
			set => AddNavigationArg(nameof(ArtistImageUrl), value);
		}

		public double HeaderHeight
		{
			get => _headerHeight;
			private set
			{
				// Raises no PropertyChanged when the value is unchanged.
				if (_headerHeight == value)
					return;

				_headerHeight = value;
				OnPropertyChanged(nameof(HeaderHeight));
			}
		}

		#endregion

		#region Overrides

		protected override void OnAppearing()
		{
			base.OnAppearing();

			ApplyStatusBarTheme(true);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			ApplyStatusBarTheme(false);
		}

		#endregion

		#region Private Helper Methods

		private void ApplyStatusBarTheme(bool showingPage)
		{
			// Dark is forced only on iOS while appearing; on disappearing, or on other platforms,
			// the current app theme is applied.
			Core.Enum.ApplicationTheme theme = (showingPage && Device.RuntimePlatform == Device.iOS) ? Core.Enum.ApplicationTheme.Dark : FormsApp.CurrentTheme;

			StatusBarService.UpdateTheme(theme);
		}

		#endregion
	}
}

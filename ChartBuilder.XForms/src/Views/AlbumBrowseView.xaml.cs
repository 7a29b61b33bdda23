/*
 * A content view whose album grid recalculates its column count from the main page's width
 * whenever the view is resized.
 */
using System;
using ChartBuilder.XForms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AlbumBrowseView : ContentView
	{
		public AlbumBrowseView()
		{
			InitializeComponent();
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			var parentWidth = Application.Current.MainPage.Width;
			// The column count is recalculated only once the view has a positive width.
			if (width > 0)
			{
				var decimalSpans = parentWidth / 223;
				// Rounding up means a 500-wide page (2.24 units of 223) gets 3 columns.
				_gridLayout.Span = (int)Math.Ceiling(decimalSpans);
				_albumListView.ItemsLayout = _gridLayout;
			}
		}
	}
}

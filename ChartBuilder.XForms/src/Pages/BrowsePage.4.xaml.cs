/*
 * Code-behind for a browse page that loads its XAML, reloads the favorites list through the view
 * model whenever a starred state changes, and supplies a template for subcategory rows.
 */
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.ViewModels;
using ChartBuilder.XForms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrowsePage : MvvmContentPage
    {
        public BrowsePage()
        {
            InitializeComponent();
        }

        public BrowsePage(string categoryId, string searchQuery, ContentPresentation presentation)
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast requires BindingContext to be a BrowsePageVM: any other type throws
        /// InvalidCastException, and null throws when the command is read.
        /// </summary>
        void Handle_StarredChanged(object sender, StarredChangedEventArgs e)
        {
            ((BrowsePageVM)BindingContext).RefreshFavoritesListCommand.Execute(null);
        }

        DataTemplate CreateSubcategoryTemplate()
        {
            return new DataTemplate(() =>
            {
                var row = new AlbumRowView
                {
                    Margin = new Thickness(12, 5, 0, 5),
                    HeightRequest = 75
                };
                // Each row's own BindingContext is its list item, so the tap command is taken from
                // _browseView's BindingContext instead.
                row.SetBinding(TapCommandContentView.TapCommandProperty,
                    new Binding("BindingContext.SubcategoryTappedCommand", source: _browseView));
                return row;
            });
        }
    }
}

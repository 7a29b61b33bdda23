/*
 * Loads the page's XAML at runtime, then fills four fields (the page itself and three collection
 * views) by looking up their names in that loaded markup.
 */
using System.CodeDom.Compiler;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.ViewModels;
using PanCardView.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    [XamlFilePath("Pages\\SetlistBuilderPage.xaml")]
    public partial class SetlistBuilderPage : MvvmContentPage
    {
        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(SetlistBuilderPage));
            // These lookups must come after LoadFromXaml, because the named elements exist only
            // once the markup has been loaded into this page.
            _setlistBuilderPage = this.FindByName<SetlistBuilderPage>("_setlistBuilderPage");
            _allChartCollectionView = this.FindByName<CollectionView>("_allChartCollectionView");
            _libraryChartCollectionView = this.FindByName<CollectionView>("_libraryChartCollectionView");
            _cloudChartCollectionView = this.FindByName<CollectionView>("_cloudChartCollectionView");
        }
    }
}

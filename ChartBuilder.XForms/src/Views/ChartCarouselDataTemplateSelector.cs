/*
 * Chooses the carousel template for each chart page from its ChartPageType, so scrolled, PDF and
 * placeholder pages get their own views and everything else gets the paged view.
 */
using ChartBuilder.XForms.Utility;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public class ChartCarouselDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate PagedTemplate { get; set; }
        public DataTemplate ScrolledTemplate { get; set; }
        public DataTemplate PlaceholderTemplate { get; set; }
        public DataTemplate PdfPagedTemplate { get; set; }
        public DataTemplate PdfScrolledTemplate { get; set; }
        public ChartCarouselDataTemplateSelector()
        {
            // Only the placeholder template is built here; the other four stay null until assigned
            // from outside.
            PlaceholderTemplate = new DataTemplate(typeof(ChartPlaceholderView));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The cast throws if the item is not a BaseChartPage.
            var chartPage = (BaseChartPage)item;

            switch (chartPage.ChartPageType)
            {
                case ChartPageType.Scrolled:
                    return ScrolledTemplate;
                case ChartPageType.Placeholder:
                    return PlaceholderTemplate;
                case ChartPageType.ScrolledPdf:
                    return PdfScrolledTemplate;
                case ChartPageType.PagedPdf:
                    return PdfPagedTemplate;
                // Any page type without its own case falls back to the paged template.
                default:
                    return PagedTemplate;
            }
        }
    }
}

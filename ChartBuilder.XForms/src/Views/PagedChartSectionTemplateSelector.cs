using ChartBuilder.XForms.Utility;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public class PagedChartSectionTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SectionTemplate { get; set; }
        public DataTemplate CopyRightTemplate { get; set; }
        public PagedChartSectionTemplateSelector()
        {

            CopyRightTemplate = new DataTemplate(typeof(CopyrightSectionView));
        }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {

            // The cast assumes every item is a FormsMeasuredSection, and any other item type
            // throws here.
            FormsMeasuredSection section = (FormsMeasuredSection)item;

            if (section is FormsCopyrightSection copyRightSection)
            {
                return CopyRightTemplate;
            }
            else
            {
                // If SectionTemplate was never assigned, this returns null.
                return SectionTemplate;
            }
        }
    }

}

/*
 * PanCardView carousel whose contents come from its paired XAML markup.
 */
using PanCardView;

namespace ChartBuilder.XForms.Views
{
    public partial class ChartCarouselView : CarouselView
    {
        public ChartCarouselView()
        {
            // Builds the elements declared in that XAML.
            InitializeComponent();
        }
    }
}

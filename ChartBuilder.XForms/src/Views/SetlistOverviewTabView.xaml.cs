/*
 * A Grid view that gets its layout from its XAML partial, loaded in the constructor.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public partial class SetlistOverviewTabView : Grid
    {
        public SetlistOverviewTabView()
        {
            InitializeComponent();
        }
    }
}

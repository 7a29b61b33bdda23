using Chordinator.Core;
using three_columns_xsmall_xlarge_6x2.src.services;
using three_columns_xsmall_xlarge_6x2.src.services.models.chord_chart;
using three_columns_xsmall_xlarge_6x2.src.viewmodels.chart;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChartPopupMenusView : Grid
    {
    }
}

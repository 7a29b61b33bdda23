using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CopyrightSectionView : ContentView
    {
        public CopyrightSectionView()
        {
            InitializeComponent();
        }
    }
}

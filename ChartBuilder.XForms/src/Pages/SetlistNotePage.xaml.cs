/*
 * Sets up the setlist note screen: it resolves the view model from the IoC container, builds the
 * XAML layout, and passes the Shell query values for SetlistID and Mode on as navigation
 * arguments.
 */
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
	[QueryProperty(nameof(SetlistID),   "SetlistID")]
    [QueryProperty(nameof(Mode),        "Mode")]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SetlistNotePage : MvvmContentPage
	{
        #region CONSTRUCTORS

        public SetlistNotePage()
		{
            ViewModel = SimpleIoc.Default.GetInstance<ISetlistNoteViewModel>();
            InitializeComponent();
		}
        #endregion

        #region PROPERTIES

        // Navigation
        public string SetlistID { set { AddNavigationArg("SetlistID", value); } }
        public string Mode      { set { AddNavigationArg("Mode", value); } }
        #endregion
    }
}

/*
 * Supplies the fixed SVG file names that the main tab bar binds to for its songs, setlists,
 * library and account icons.
 */
using ChartBuilder.XForms.ViewModels;

using Xamarin.Forms;

namespace ChartBuilder.XForms
{
    public class AppShellViewModel : FormsViewModel
    {
        public string SongsIconName => "browseTab.svg";
        public string SetlistsIconName => "setlistTab.svg";
        public string LibraryIconName => "libraryTab.svg";
        public string AccountIconName => "accountTab.svg";
    }
}

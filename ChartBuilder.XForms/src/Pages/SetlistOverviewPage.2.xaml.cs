/*
 * Partial setlist overview page that builds its XAML-declared controls when constructed and calls
 * HideSetlistMenu whenever the details menu changes size; the attributes map Shell navigation
 * query parameters onto the page properties of the same names.
 */
using System;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

using ChartBuilder.XForms.Effects;
using ChartBuilder.XForms.ViewModels;

namespace ChartBuilder.XForms.Pages
{
    [QueryProperty(nameof(SetlistID), nameof(SetlistID))]
    [QueryProperty(nameof(Version), nameof(Version))]
    [QueryProperty(nameof(Name), nameof(Name))]
    [QueryProperty(nameof(Date), nameof(Date))]
    [QueryProperty(nameof(Duration), nameof(Duration))]
    [QueryProperty(nameof(ShowDemoSetlist), nameof(ShowDemoSetlist))]
    public partial class SetlistOverviewPage : MvvmContentPage
    {
        public SetlistOverviewPage()
        {
            // Loads the XAML-declared controls, so it must run before any handler touches them.
            InitializeComponent();
        }

        void SetlistDetailsMenu_SizeChanged(object sender, EventArgs e)
        {
            HideSetlistMenu();
        }
    }
}

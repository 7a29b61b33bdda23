/*
 * Two enums for the view: its display state, normal or expanded, and the drag direction, with None
 * meaning no drag.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Transformations;
using Rg.Plugins.Popup.Services;
using FFImageLoading.Svg.Forms;
using Xamarin.Essentials;

namespace ChartBuilder.XForms.Views
{
    public enum RehearsalMixViewState
    {
        Normal,
        Expanded
    }

    public enum DragDirection
    {
        None,
        Up,
        Down
    }
}

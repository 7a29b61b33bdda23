/*
 * Holds two settable enum values: the navigation device service mode and the selected device
 * action.
 */
using ChartBuilder.Core.Enum;

namespace ChartBuilder.XForms.ViewModels
{
    public interface IExternalControllerViewModel : IViewModel
    {
        NavigationDeviceServiceMode NavigationDeviceServiceMode { get; set; }

        NavigationDeviceAction SelectedAction { get; set; }
    }
}

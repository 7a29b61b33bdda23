/*
 * Static factories that return a new Binding on each call for the device layout; each path
 * resolves against the binding context where the binding is applied.
 */
using ChartBuilder.Core;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlaybackSyncPage : MvvmContentPage
    {
        // Bindings of the device layout, typed against PlaybackDevice
        private static BindingBase CreateDeviceBinding()
        {
            // The path "." binds the whole context object, not one of its properties.
            return new Binding(".");
        }

        private static BindingBase CreatePlaybackHostDeviceBinding()
        {
            // nameof keeps this path matching the property if the property is renamed.
            return new Binding(nameof(PlaybackDevice.PlaybackHostDevice));
        }

        private static BindingBase CreateSetlistNameBinding()
        {
            return new Binding(nameof(PlaybackDevice.SetlistName));
        }

        private static BindingBase CreateSetlistDateBinding()
        {
            return new Binding(nameof(PlaybackDevice.SetlistDate));
        }
    }
}

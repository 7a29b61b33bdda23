/*
 * Base contract that most interfaces here extend, directly or through another interface. It
 * requires property-change notification, event registration and unregistration, asynchronous
 * initialization from string arguments, reset, busy and active state, disposal and an orientation
 * hook.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace ChartBuilder.XForms.ViewModels
{
    public interface IViewModel : INotifyPropertyChanged
    {
        void RegisterEvents();

        void UnregisterEvents();

        Task InitializeAsync(Dictionary<string, string> args);

        Task ResetAsync();

        bool IsBusy { get; }

        bool IsActive { get; set; }

        void Dispose();

        void OnPageOrientationUpdated();
    }
}

/*
 * Adds one parameterless event, OpenWelcomeRequested, to the shared view model contract.
 */
using System;

namespace ChartBuilder.XForms.ViewModels
{
    public interface IPlaybackSyncViewModel : IViewModel
    {
        event Action OpenWelcomeRequested;
    }
}

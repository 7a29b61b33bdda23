/*
 * Builds on the browse contract, so it also searches, and adds setlist updates, an empty-state
 * flag and a nullable duplicate-request event.
 */
using System;
using ChartBuilder.Core.Domain;

namespace ChartBuilder.XForms.ViewModels
{
    public interface ISetlistTeamViewModel : IBrowseViewModel
    {
        void UpdateSetlist(Setlist setlist);

        bool ShowEmptyState { get; }

        event Action? DuplicateSetlistRequested;
    }
}

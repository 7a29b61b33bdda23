/*
 * Declares the contract for a view model that picks and saves arrangements of a chart. It extends
 * the shared view model contract and raises parameterless events so a view can open or close a
 * popup and show or hide a loading indicator.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Domain.Arrangements;

namespace ChartBuilder.XForms.ViewModels
{
    public interface IArrangementsViewModel : IViewModel
    {
        event Action PopupOpenRequested;
        event Action PopupCloseRequested;
        event Action ShowLoadingRequested;
        event Action HideLoadingRequested;

        bool IsArrangementSelectionShowing { get; set; }

        ArrangementOptionViewModel SelectedArrangement { get; }

        /// <summary>
        /// The params array lets callers pass zero or more setlist charts, and isDemoMode defaults
        /// to false.
        /// </summary>
        Task InitializeAsync(bool isDemoMode = false, params SetlistChart[] charts);

        Task ChartSelectedAsync(Chart chart, int arrangementID = 0, int arrangementVersion = 1);

        Task<IEnumerable<ArrangementListItem>> GetArrangementsForChartAsync(int libraryID, int selectedArrangementID);

        Task<bool> SaveToCloudAsync(IList<SetlistSongSection> sections);

        Task<bool> SaveAsNewAsync(IList<SetlistSongSection> sections);

        void OpenArrangementSelection();
    }
}

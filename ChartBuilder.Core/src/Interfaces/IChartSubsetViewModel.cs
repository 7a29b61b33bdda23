/*
 * View-model contract for one song's chart: identity and key IDs, display metadata, tempo and time
 * signature, availability flags, a command to open the chart and an async add-to-setlist action.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Interfaces
{
    public interface IChartSubsetViewModel
    {
        ChartContentType ChartType { get; }
        /// <summary>
        /// SelectedSetlistID and SelectedKeyID are the only settable members of this contract.
        /// </summary>
        int SelectedSetlistID { get; set;  }
        int SelectedChartID { get; }
        int SelectedLanguageID { get; }
        int OriginalKeyID { get; }
        string OriginalKey { get; }
        int SelectedKeyID { get; set; }
        string Title { get; }
        string Artist { get; }
        string ImageUrlThumb { get; }
        string ImageUrl { get; }
        int Version { get; }
        bool HasChartAvailable { get; }
        bool ShowPlaceholder { get; }
        decimal Bpm { get; }
        string TimeSignature { get; }
        int SongID { get; }

        /// <summary>
        /// forceUploadSetlist defaults to false.
        /// </summary>
        Task AddToSetlistAsync(bool forceUploadSetlist= false);
        ICommand OpenChartCommand { get; }
        bool CanUpdateSetlists { get; }
    }
}

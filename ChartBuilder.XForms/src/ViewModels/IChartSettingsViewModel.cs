/*
 * Contract for the view model behind a chart's settings. It is initialized with a chart plus an
 * optional setlist song, annotations, PDFs and arrangements. It exposes key, capo and
 * chart-selection state for binding. It reports changes through a typed settings-updated event and
 * a parameterless event for a deleted selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Domain.Arrangements;
using ChartBuilder.XForms.Controls;

namespace ChartBuilder.XForms.ViewModels
{
    public interface IChartSettingsViewModel : IViewModel
    {
        event EventHandler<ChartSettingsUpdatedEventArgs> ChartSettingsUpdated;

        event Action SelectedChartSelectionDeleted;

        /// <summary>
        /// Only the chart is required. The nullable arguments and selectedPdfID default to null,
        /// isDemoMode and forceInitialization default to false, and showArrangementSelection
        /// defaults to true.
        /// </summary>
        Task InitializeAsync(
            Chart chart,
            SetlistSong? setlistSong = null,
            IEnumerable<AnnotationListItem>? annotations = null,
            IEnumerable<Pdf>? pdfs = null,
            IEnumerable<ArrangementListItem>? arrangements = null,
            int? selectedPdfID = null,
            bool isDemoMode = false,
            bool forceInitialization = false,
            bool showArrangementSelection = true);

        void SetAnnotations(IEnumerable<AnnotationListItem> annotations);

        void SetPdfs(IEnumerable<Pdf>? pdfs, int? selectedID, bool isPlaceholder);

        Task RefreshChartSelections(bool forceUpdate);

        (int partID, bool isUpMix) GetRehearsalMixSettings();

        Task<ChartAttributeSettings> GetSettingsAsync(int chartSettingsID);

        /// <summary>
        /// Unlike UpdateChartSettingsIDAsync, this method is synchronous, and its name marks the
        /// change as not saved.
        /// </summary>
        void UpdateChartSelectionSettingWithoutSaving(int chartSelectionID);

        Task UpdateChartSettingsIDAsync(int chartSettingIDToUpdate, Chart chart, SetlistSong setlistSong);

        string FullKeySignature { get; }

        string CapoKey { get; }

        int? CapoFret { get; }

        int? CurrentKeyID { get; }

        string CurrentKey { get; }

        bool IsRefreshingChartSelections { get; }

        ObservableCollection<ISelectableOption<int>> ChartSelections { get; }

        bool PdfChartSelected { get; }

        int ChartSelectionID { get; }
    }
}

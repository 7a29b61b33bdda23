/*
 * Per-chart display choices (language, key, capo key, annotation, selection and rehearsal-mix
 * part) stored under one identity.
 */
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Domain
{
    public class ChartAttributeSettings : IIdentity<int>
    {
        /// <summary>
        /// Uses SetlistSongID when set, else ChartID, so a chart opened from a setlist entry gets a
        /// different ID from the same chart opened on its own.
        /// </summary>
        public int ID => SetlistSongID ?? ChartID;
        public int ChartID { get; set; }
        public int? SetlistSongID { get; set; }
        public int SelectedLanguageID { get; set; }
        public string OriginalKey { get; set; }
        public int OriginalKeyID { get; set; }
        public int CurrentKeyID { get; set; }
        public string CurrentKey { get; set; }
        public string CurrentCapoKey { get; set; }
        public int CurrentAnnotationID { get; set; }
        public int ChartSelectionID { get; set; }
        public int RehearsalMixPartID { get; set; }
        public bool RehearsalMixIsUpMix { get; set; }
    }
}

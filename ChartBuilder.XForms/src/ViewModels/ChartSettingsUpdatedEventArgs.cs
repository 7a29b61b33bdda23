/*
 * Bundles key, language and chart-selection changes from a chart settings update into one event
 * payload, where a null part or missing ID means that part did not change. KeyChange picks the key
 * to use, preferring the capo key.
 */
namespace ChartBuilder.XForms.ViewModels
{
    public class ChartSettingsUpdatedEventArgs : System.EventArgs
    {
        public ChartSettingsUpdatedEventArgs(KeyChange keyChange, LanguageChange languageChange, int? chartSelectionID)
        {
            KeyChange = keyChange;
            LanguageChange = languageChange;
            ChartSelectionID = chartSelectionID;
        }

        public LanguageChange LanguageChange { get; }
        public KeyChange KeyChange { get; }
        public int? ChartSelectionID { get; }

        /// <summary>
        /// Each flag tests only for presence, so one event may carry any mix of changes, or none.
        /// </summary>
        public bool HasKeyChange => KeyChange != null;
        public bool HasLanguageChange => LanguageChange != null;
        public bool HasChartSelectionChange => ChartSelectionID.HasValue;
    }


    public class KeyChange
    {
        public KeyChange(int keyID, string key, int? capoKeyID, string capoKey, int? capoFret)
        {
            KeyID = keyID;
            Key = key;
            CapoKey = capoKey;
            CapoFret = capoFret;
            CapoKeyID = capoKeyID;
        }

        public int KeyID { get; }

        public string Key { get; set; }

        public int? CapoKeyID { get; set; }

        public int? CapoFret { get; set; }

        public string CapoKey { get; set; }
        /// <summary>
        /// An empty or null CapoKey falls back to Key.
        /// </summary>
        public string SelectedKey => string.IsNullOrEmpty(CapoKey) ? Key : CapoKey;
        /// <summary>
        /// This also needs CapoKeyID, so with CapoKey "G" and CapoKeyID null, SelectedKey is "G"
        /// while SelectedKeyID is KeyID.
        /// </summary>
        public int SelectedKeyID => string.IsNullOrEmpty(CapoKey) || !CapoKeyID.HasValue ? KeyID : CapoKeyID.Value;
    }

    public class LanguageChange
    {
        public LanguageChange(int chartID, int version)
        {
            ChartID = chartID;
            Version = version;
        }

        public int ChartID { get; set; }

        public int Version { get; set; }
    }
}

/*
 * Selectable chart or document choice keyed by an integer ID. Its icon is chosen from the
 * selection type, and it offers three ready-made entries.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Resources;
using System.Diagnostics.CodeAnalysis;

namespace ChartBuilder.XForms.ViewModels.SelectionOptions
{
    public class ChartSelectionOption : SelectableOption<int>
    {
        public ChartSelectionOption(int value, string title, bool isSelected, bool isDownloaded
            , ChartSelectionType type) : base(value, title, null, isSelected)
        {
            Type = type;
            IsDownloaded = isDownloaded;

            // Only Chart and Document get an icon. Any other type, such as Select, keeps the null
            // image passed to the base.
            switch (type)
            {
                case ChartSelectionType.ChordPro: ImageResource = "res:chartbuilder.svg"; break;
                case ChartSelectionType.PDF: ImageResource = "res:pdf.svg"; break;
            }
        }

        public ChartSelectionType Type { get; }

        public bool IsDownloaded { get; }

        /// <summary>
        /// Each access builds a new instance, so the presets are never shared and their selection
        /// state stays independent. Their IDs of -1, -2 and 0 keep them apart from one another.
        /// </summary>
        public static ChartSelectionOption Select
            => new ChartSelectionOption(-1, AppResources.SelectText, false, true, ChartSelectionType.None);

        public static ChartSelectionOption NoneInKey
            => new ChartSelectionOption(-2, AppResources.NoChartsAvailableDetailText, false, true, ChartSelectionType.None);

        public static ChartSelectionOption ChordPro
            => new ChartSelectionOption(
                0, AppResources.OriginalChartText,
                false, true,
                ChartSelectionType.ChordPro
            );
    }
}

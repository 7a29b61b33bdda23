/*
 * Copies an audio section's IDs, timing and both theme colours into a selectable item, together
 * with the width share the caller supplies.
 */
using ChartBuilder.Core.Domain;
using System.Diagnostics.CodeAnalysis;

namespace ChartBuilder.XForms.ViewModels.SelectionOptions
{
    public class AudioSectionOption : SelectableOption
    {
        public AudioSectionOption(AudioSection section, double widthPercentage)
        {
            SongSectionID = section.SongSectionID;
            SetlistSongSectionID = section.SetlistSongSectionID;
            StartMillis = section.StartMillis;
            LengthMillis = section.LengthMillis;
            WidthPercentage = widthPercentage;
            ColorDark = section.ColorDark;
            ColorLight = section.ColorLight;
        }

        public int SongSectionID { get; }

        public int SetlistSongSectionID { get; }

        public long StartMillis { get; }

        public long LengthMillis { get; }

        public double WidthPercentage { get; }

        public string ColorDark { get; }

        public string ColorLight { get; }

        /// <summary>
        /// This is evaluated on every read, so it follows the theme at that moment. Only the Dark
        /// theme picks ColorDark, and every other theme gets ColorLight. No change notice is raised
        /// when the theme switches.
        /// </summary>
        public string Color => FormsApp.CurrentTheme == Core.Enum.ApplicationTheme.Dark ? ColorDark : ColorLight;
    }
}

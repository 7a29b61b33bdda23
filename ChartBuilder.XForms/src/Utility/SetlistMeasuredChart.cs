using ChartBuilder.Core.Domain;
using ChartBuilder.XForms.ViewModels;

namespace ChartBuilder.XForms.Utility
{
    /// <summary>
    /// A measured chart that also carries setlist details: its position, the setlist song ID and a
    /// selected key.
    /// </summary>
    public class SetlistMeasuredChart : FormsMeasuredChart
    {
        public SetlistPosition Position { get; set; }

        public int SetlistSongID { get; set; }

        public string SelectedKey { get; set; }
        
        public static SetlistMeasuredChart MeasureSetlistChart(SetlistChart chart, ChartCustomizations chartCustomizations, int highlightedSectionId, bool isLooping)
        {
            var measured = MeasureChart<SetlistMeasuredChart>(chart, chartCustomizations, highlightedSectionId, isLooping);
            // A chart without a setlist song gets ID 0. Position and SelectedKey are not set here
            // and are left to the caller.
            measured.SetlistSongID = chart.SetlistSong?.ID ?? 0;

            return measured;
        }
	}
}

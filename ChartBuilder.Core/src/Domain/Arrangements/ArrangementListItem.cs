/*
 * Display summary of an arrangement built by Arrangement.AsArrangementListItem; ID is fixed at
 * construction while version, title and download state can be updated in place.
 */
namespace ChartBuilder.Core.Domain.Arrangements
{
    public class ArrangementListItem
    {
        public ArrangementListItem(int id, string title, bool isDownloaded, int version)
        {
            ID = id;
            Title = title;
            IsDownloaded = isDownloaded;
            Version = version;
        }

        public int ID { get; }
        public int Version { get; set; }
        public string Title { get; set; }
        public bool IsDownloaded { get; set; }
    }
}

/*
 * Five chart page kinds: Scrolled and Paged, a Pdf counterpart of each, and Placeholder.
 */
namespace ChartBuilder.XForms.Utility
{
    /// <summary>
    /// Describes the different pages that will be enabled in the spinner
    /// to swipe and present a glance through the setlist, or a song
    /// preview from the song browser screen.
    /// </summary>
    public enum ChartPageType
    {
        Scrolled,
        Paged,
        Placeholder,
        ScrolledPdf,
        PagedPdf
    }
}

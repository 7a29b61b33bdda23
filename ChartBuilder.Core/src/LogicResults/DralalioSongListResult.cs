/*
 * Paged Song list. The constructor adds nothing, and the base supplies the empty list.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.LogicResults
{
    public class DralalioSongListResult : PagedListResult<Song>
    {
        public DralalioSongListResult()
        {
        }
    }
}

/*
 * Adds a SongDetails lookup keyed by song, setlist song and demo setlist song IDs.
 */
using System.Threading.Tasks;
using ChartBuilder.Core.Domain.RehearsalMix;

namespace ChartBuilder.Core.Data
{
    public interface IRehearsalMixSongDetailsRepository : IRepository< SongDetails >
    {
        Task<SongDetails> GetAsync( int songID, int setlistSongID, int demoSetlistSongID, Enum.ContextType context );
    }
}

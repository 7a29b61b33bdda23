/*
 * Extends the StemFileInfo repository with composite-key lookups: one stem by stem, key, mix type
 * and flags, or a song's stems for a key, plus DeleteJSFilesAsync.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ChartBuilder.Core.Domain.RehearsalMix;

namespace ChartBuilder.Core.Data
{
    public interface IRehearsalMixStemFileInfoRepository : IRepository< StemFileInfo >
    {
        Task< StemFileInfo > GetAsync( int stemID, int rehearsalMixKeyID, string mixType, bool isCustomArrangement, 
            bool isPreview, Enum.ContextType context );
        Task<IEnumerable<StemFileInfo>> GetAllAsync( int songID, int localKeyID, bool isCustomArrangement,
            bool isPreview, Enum.ContextType context );
        Task DeleteJSFilesAsync();
    }
}

/*
 * Adds to the ModifiedSetlist repository queries for stored IDs and a unique setlist song ID,
 * defaulting to Account context.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Data
{
    public interface IModifiedSetlistRepository : IRepository<ModifiedSetlist>
    {
        Task<List<int>> GetIDsAsync(ContextType context = ContextType.Account);
        Task<int> GetUniqueSetlistSongIDAsync(ContextType context = ContextType.Account);
    }
}

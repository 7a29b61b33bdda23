/*
 * Declares asynchronous create, list, read, update and delete calls for arrangements. An
 * arrangement is saved as a title and a list of setlist song sections under a library ID.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ChartBuilder.Core.API.DTO.Arrangements;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Utility;
using Newtonsoft.Json;
using Chordinator.Core;
using ChartBuilder.Core.API.DTO;

namespace ChartBuilder.Core.API
{
    public interface IArrangementsAPI
    {
        Task<ArrangementSaveResultDTO> CreateAsync(int libraryID, string title, IList<SetlistSongSection> sections);

        Task<ArrangementListResultDTO> GetListAsync (int libraryID);

        Task<ArrangementDetailResultDTO> GetAsync (int arrangementID);

        /// <summary>
        /// Like CreateAsync, this returns a save result rather than the detail result that GetAsync
        /// returns.
        /// </summary>
        Task<ArrangementSaveResultDTO> UpdateAsync (int arrangementID, int libraryID, string title, IList<SetlistSongSection> sections);

        Task<ApiResultDTO> DeleteAsync (int arrangementID);
    }
}

using System.Collections.Generic;
using System.Threading.Tasks;
using ChartBuilder.Core.API.DTO.Algorithm;
using ChartBuilder.Core.API.DTO.Arrangements;
using ChartBuilder.Core.Chart.Schema;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Extensions;
using ChartBuilder.Core.Utility;
using Newtonsoft.Json;
using ChartBuilder.Core.Chart.Patches;
using ChartBuilder.Core.Chart.Rendering;
using Chordinator.Core.Formatting;
using Chordinator.Core.Rendering;
using ChartBuilder.Core.Config;
using ChartBuilder.Core.Chart.Layout;
using Chordinator.Core;
using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.API.DTO.Setlists;
using ChartBuilder.Core.API.DTO.Songs;

namespace ChartBuilder.Core.API
{
    public interface IArrangementsAPI
    {
        Task<ArrangementSaveResultDTO> CreateAsync(int libraryID, string title, IList<SetlistSongSection> sections);

        Task<ArrangementListResultDTO> GetListAsync (int libraryID);

        Task<ArrangementDetailResultDTO> GetAsync (int arrangementID);

        Task<ArrangementSaveResultDTO> UpdateAsync (int arrangementID, int libraryID, string title, IList<SetlistSongSection> sections);

        Task<ApiResultDTO> DeleteAsync (int arrangementID);
    }
}

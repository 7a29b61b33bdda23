/*
 * Turns arrangement operations into POST requests. Each method writes a trace line, packs its
 * arguments into a request DTO and passes it, with a path from ApiResourceString, to the injected
 * API processor. Create and update share one save path and one section conversion step.
 */
using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.API.DTO.Arrangements;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ChartBuilder.Core.API {
  internal class ArrangementsAPI : IArrangementsAPI {

    private IApiProcessor _apiProcessor { get; }

    public ArrangementsAPI(IApiProcessor apiProcessor) {
      _apiProcessor = apiProcessor;
    }

    /// <summary>
    /// Returns the processor's task without awaiting it, so a failure reaches the caller only when
    /// the caller awaits.
    /// </summary>
    public Task<ArrangementSaveResultDTO> CreateAsync(int libraryID, string title, IList<SetlistSongSection> sections) {
      App.Logger().Trace($"Creating arrangement {title} for library item {libraryID} via the API");
      var transformedSections = TransformSectionsToDTOs(sections);
      var request = new ArrangementCreateRequestDTO(libraryID, title, transformedSections);
      return _apiProcessor.PostAsync<ArrangementSaveResultDTO, ArrangementCreateRequestDTO>(ApiResourceString.ArrangementSave, request);
    }

    /// <summary>
    /// Awaited here so the count can be logged. Arrangements is read only for an Authenticated
    /// result, and the response is returned unchanged either way.
    /// </summary>
    public async Task<ArrangementListResultDTO> GetListAsync(int libraryID) {
      App.Logger().Trace($"Fetching arrangements for library item {libraryID} via the API");
      var request = new ArrangementListRequestDTO(libraryID);
      var response = await _apiProcessor.PostAsync<ArrangementListResultDTO, ArrangementListRequestDTO>(ApiResourceString.ArrangementList, request);
      if (response.Type == ApiResultType.Authenticated) {
        App.Logger().Trace($"Fetched {response.Arrangements.Count} arrangements for library item {libraryID} from API");
      }
      return response;
    }

    public Task<ArrangementDetailResultDTO> GetAsync(int arrangementID) {
      App.Logger().Trace($"Fetching arrangement {arrangementID} via the API");
      var request = new ArrangementDetailRequestDTO(arrangementID);
      return _apiProcessor.PostAsync<ArrangementDetailResultDTO, ArrangementDetailRequestDTO>(ApiResourceString.ArrangementDetails, request);
    }

    /// <summary>
    /// Posts to the same path as CreateAsync, adding only the arrangement ID to the body.
    /// </summary>
    public Task<ArrangementSaveResultDTO> UpdateAsync(int arrangementID, int libraryID, string title, IList<SetlistSongSection> sections) {
      App.Logger().Trace($"Updating arrangement {title} [{arrangementID}] for library item {libraryID} via the API");
      var transformedSections = TransformSectionsToDTOs(sections);
      var request = new ArrangementUpdateRequestDTO(arrangementID, libraryID, title, transformedSections);
      return _apiProcessor.PostAsync<ArrangementSaveResultDTO, ArrangementUpdateRequestDTO>(ApiResourceString.ArrangementSave, request);
    }

    public Task<ApiResultDTO> DeleteAsync(int arrangementID) {
      App.Logger().Trace($"Deleting arrangement {arrangementID} via the API");
      // Reuses the detail request type, which carries just the ID, but sends it to the delete
      // path.
      var request = new ArrangementDetailRequestDTO(arrangementID);
      return _apiProcessor.PostAsync<ApiResultDTO, ArrangementDetailRequestDTO>(ApiResourceString.ArrangementDelete, request);
    }

    /// <summary>
    /// Numbers sections from 1 in list order, so [A, B, C] become positions 1, 2 and 3, and
    /// reordering the list reorders the saved arrangement. An empty list yields an empty result,
    /// and a null list throws when Count is read.
    /// </summary>
    IEnumerable<SaveArrangementSectionDTO> TransformSectionsToDTOs(IList<SetlistSongSection> sections) {
      var results = new List<SaveArrangementSectionDTO>();
      for (int i = 0; i < sections.Count; i++) {
        var section = sections[i];
        results.Add(new SaveArrangementSectionDTO(section.SongSectionID, section.SectionID, i + 1));
      }
      return results;
    }
  }
}

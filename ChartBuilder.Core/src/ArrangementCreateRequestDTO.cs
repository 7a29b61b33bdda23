using System.Collections.Generic;
using Newtonsoft.Json;

namespace ChartBuilder.Core
{
    public class ArrangementCreateRequestDTO
    {
        public ArrangementCreateRequestDTO(int libraryID, string title, IEnumerable<SaveArrangementSectionDTO> sections)
        {
            LibraryID = libraryID;
            Title = title;
            Sections = sections;
        }

        public int LibraryID { get; }

        public string Title { get; }

        [JsonProperty("songSections")]
        public IEnumerable<SaveArrangementSectionDTO> Sections { get; }
    }
}

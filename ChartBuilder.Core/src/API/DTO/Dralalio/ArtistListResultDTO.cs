/*
 * Paged artist results; Artists reads and writes the base Items list, so the constructor's empty
 * list becomes Items itself.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
    public class ArtistListResultDTO : PagedItemsResultDTO<ArtistDTO>
    {
        public ArtistListResultDTO()
        {
            Artists = new List<ArtistDTO>();
        }

        public IList<ArtistDTO> Artists
        {
            get { return Items; }
            set { Items = value; }
        }
    }
}

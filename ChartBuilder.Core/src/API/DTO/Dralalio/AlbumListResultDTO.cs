/*
 * Paged album results; Albums reads and writes the base Items list, so the constructor's empty
 * list becomes Items itself.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
    public class AlbumListResultDTO : PagedItemsResultDTO<AlbumDTO>
    {
        public AlbumListResultDTO()
        {
            Albums = new List<AlbumDTO>();
        }

        public IList<AlbumDTO> Albums
        {
            get { return Items; }
            set { Items = value; }
        }
    }
}

/*
 * Paged genre results where Genres aliases the base Items; no starting list is set here.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
    public class GenreListResultDTO : PagedItemsResultDTO<GenreDTO>
    {
        public IList<GenreDTO> Genres
        {
            get { return Items; }
            set { Items = value; }
        }
    }
}

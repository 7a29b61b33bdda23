using System.Collections.Generic;
using ChartBuilder.Core.Annotations;

namespace ChartBuilder.Core.Services
{
    public interface IDtoParsingService
    {
        ChartBuilder.Core.Domain.Album ParseAlbum(ChartBuilder.Core.API.DTO.Dralalio.AlbumDTO dto);
        ChartBuilder.Core.Domain.Artist ParseArtist(ChartBuilder.Core.API.DTO.Dralalio.ArtistDTO dto);
        ChartBuilder.Core.Domain.Chart ParseCloudChart(ChartBuilder.Core.API.DTO.Cloud.CloudChartResultDTO dto, ChartBuilder.Core.Domain.Account currentAccount);
        ChartBuilder.Core.Domain.Chart ParseChart(ChartBuilder.Core.API.DTO.ChartResultDTO dto);
        ChartBuilder.Core.Domain.Genre ParseGenre(ChartBuilder.Core.API.DTO.Dralalio.GenreDTO dto);
        ChartBuilder.Core.Domain.Song ParseSong(ChartBuilder.Core.API.DTO.Dralalio.SongDTO dto);
        ChartBuilder.Core.Domain.SongLanguage ParseSongLanguage(ChartBuilder.Core.API.DTO.Dralalio.SongLanguageDTO songLanguage);
        ChartBuilder.Core.Domain.Theme ParseTheme(ChartBuilder.Core.API.DTO.Dralalio.ThemeDTO dto);
        ChartBuilder.Core.Domain.LibrarySong ParseLibrarySong(ChartBuilder.Core.API.DTO.Dralalio.LibrarySongDTO dto);
        IEnumerable<Annotation> ParseAnnotations(string annotation);
        ChartBuilder.Core.Domain.Pdf ParsePdf(ChartBuilder.Core.API.DTO.PdfListItemDTO dto, int libraryID, ChartBuilder.Core.Enum.ChartContentType contentType);
    }
}

namespace ChartBuilder.Core.API.DTO
{
    public class RequestNewSongChartRequestDTO
    {
        public RequestNewSongChartRequestDTO(string title, string artist, string album)
        {
            Title = title;
            Artist = artist;
            Album = album;
        }

        public string Title { get; }
        public string Artist { get; }
        public string Album { get; }
    }
}

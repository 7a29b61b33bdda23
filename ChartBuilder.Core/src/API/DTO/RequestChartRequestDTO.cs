namespace ChartBuilder.Core.API.DTO
{
    public class RequestChartRequestDTO
    {
        public RequestChartRequestDTO(int songID)
        {
            SongID = songID;
        }

        public int SongID { get; }
    }
}

namespace ChartBuilder.Core.API.DTO
{
    public class CapoDTO
    {
        public CapoDTO()
        {
        }

        public string Key { get; set; }
        public int Fret { get; set; }
        public string OriginalKey { get; set; }
    }
}

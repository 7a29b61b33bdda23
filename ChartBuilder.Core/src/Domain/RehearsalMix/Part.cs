/*
 * Plain record for a part with its ID, title and AnyKey flag.
 */
namespace ChartBuilder.Core.Domain.RehearsalMix
{
    public class Part
    {
        public string Title { get; set; }
        public int PartID { get; set; }
        public bool AnyKey { get; set; }
    }
}

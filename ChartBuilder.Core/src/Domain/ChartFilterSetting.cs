/*
 * Pairs one enum option with its display title and image resource.
 */
namespace ChartBuilder.Core.Domain
{
    public class ChartFilterSetting<T> where T : struct
    {
        public string ImageResource { get; set; }
        public string Title { get; set; }
        public T Type { get; set; }
    }
}

/*
 * ID and name pair for a time signature.
 */
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Domain
{
    public class TimeSignature : IIdentity<int>
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }
}

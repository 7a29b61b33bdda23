/*
 * Pairs a setlist's ID with a version number and has no behaviour.
 */
namespace ChartBuilder.Core.Domain
{
    public class SetlistIdentifier
    {
        public int ID { get; set; }

        public int Version { get; set; }
    }
}

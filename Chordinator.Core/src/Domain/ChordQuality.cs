/*
 * Pairs a chord quality string with its extension string.
 */
namespace Chordinator.Core.Domain
{
    public class ChordQuality
    {
        public string Quality { get; set; }
        public string Extension { get; set; }
    }
}

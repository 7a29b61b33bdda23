/*
 * Record of one stem: its part, key values, preview window bounds and waveform URL.
 */
namespace ChartBuilder.Core.Domain.RehearsalMix
{
    public class Stem
    {
        public int StemID { get; set; }
        public int PartID { get; set; }
        public int RehearsalMixKeyID { get; set; }
        public int KeyID { get; set; }
        public int PreviewStart { get; set; }
        public int PreviewEnd { get; set; }
        public string WaveformUrl { get; set; }
    }

}

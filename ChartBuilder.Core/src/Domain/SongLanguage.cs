/*
 * One language version of a song chart; Copy returns a new instance with the same four values, so
 * edits to the copy leave the original unchanged.
 */
namespace ChartBuilder.Core.Domain
{
    public class SongLanguage
    {
        public int ChartLanguageID { get; set; }
        public int ID { get; set; }
        public string Name { get; set; }
        public int Version { get; set; }

        public SongLanguage Copy()
        {
            return new SongLanguage
            {
                ID = ID,
                ChartLanguageID = ChartLanguageID,
                Name = Name,
                Version = Version
            };
        }
    }
}

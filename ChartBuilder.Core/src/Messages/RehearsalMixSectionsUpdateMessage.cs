/*
 * Sends the rehearsal mix's full section list, whether it is the default arrangement, the
 * highlighted setlist section and the looping state. HighlightedSetlistSongSectionID is 0 when
 * none is given, and IsLooping defaults to false.
 */
using ChartBuilder.Core.Domain;
using System.Collections.Generic;

namespace ChartBuilder.Core.Messages
{
    public class RehearsalMixSectionsUpdateMessage
    {
        public RehearsalMixSectionsUpdateMessage(IReadOnlyList<SetlistSongSection> sections, bool isDefaultArrangement, int highlightedSetlistSongSectionID = default(int), bool isLooping = false)
        {
            Sections = sections;
            IsDefaultArrangement = isDefaultArrangement;
            HighlightedSetlistSongSectionID = highlightedSetlistSongSectionID;
            IsLooping = isLooping;
        }

        public IReadOnlyList<SetlistSongSection> Sections { get; }
        public bool IsDefaultArrangement { get; }
        public int HighlightedSetlistSongSectionID { get; }
        public bool IsLooping { get; }
    }
}

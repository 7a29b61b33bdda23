/*
 * Describes one rehearsal-mix song with its parts, stems, timed sections and any custom
 * arrangement, and turns sections into AudioSection ranges. Both section methods take each range's
 * end from the next entry in Sections through GetEndTime; GetSetlistSections orders and filters by
 * the setlist's sections and falls back to GetReferenceSections when none are given.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System;

namespace ChartBuilder.Core.Domain.RehearsalMix
{
    public class SongDetails : IIdentity<int>
    {
        /// <summary>
        /// Collections start empty rather than null, so IsCustomArrangement and the section methods
        /// work on an instance with nothing loaded.
        /// </summary>
        public SongDetails ()
        {
            PartCategories = Enumerable.Empty<PartCategory>();
            Stems = Enumerable.Empty<Stem>();
            Sections = Enumerable.Empty<Section>();
            ArrangementSections = Enumerable.Empty<ArrangementSection>();
        }

        /// <summary>
        /// ID is computed on each read from the three source IDs joined with colons, so it changes
        /// whenever one of them changes.
        /// </summary>
        public int ID => $"{SongID}:{SetlistSongID}:{DemoSetlistSongID}".GetHashCode();
        public int SongID { get; set; }
        public int SetlistSongID { get; set; }
        public int DemoSetlistSongID { get; set; }
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string SongUrl { get; set; }
        public string AlbumUrl { get; set; }
        public string Album2xUrl { get; set; }
        public double SecondDuration { get; set; }
        public int OriginalKeyID { get; set; }
        public bool IsPreview { get; set; }
        public IEnumerable < PartCategory > PartCategories { get; set; }
        public IEnumerable<Stem> Stems { get; set; }
        public IEnumerable<Section> Sections { get; set; }
        public IEnumerable<ArrangementSection> ArrangementSections { get; set; }
        public bool IsCustomArrangement => ArrangementSections.Any();

        public IReadOnlyList<AudioSection> GetReferenceSections()
        {
            var others = Sections.ToList();

            return Sections.Select(s =>
                s.AsAudioSection(GetEndTime(s, others), 0)
            ).ToArray();
        }

        public IReadOnlyList<AudioSection> GetSetlistSections(IReadOnlyCollection<SetlistSongSection> setlistSongSections)
        {
            if(setlistSongSections != null && setlistSongSections.Count() > 0)
            {
                var pairs = setlistSongSections.Select(a => new
                {
                    Section = Sections.FirstOrDefault(s => s.SectionID == a.SongSectionID),
                    a.SetlistSongSectionID
                });

                var others = Sections.ToList();

                // Setlist entries whose SongSectionID matches no SectionID are dropped; a section
                // used twice yields two ranges with the same times but different setlist section
                // IDs.
                return pairs
                    .Where(x => x.Section != null)
                    .Select(x =>x.Section.AsAudioSection(GetEndTime(x.Section, others), x.SetlistSongSectionID))
                    .ToArray();
            }
            else
            {
                return GetReferenceSections();
            }
        }

        /// <summary>
        /// The end is one millisecond before the next section's start in list order, or the full
        /// duration for the last: sections at 0, 15000 and 40000 in a 60.5-second song end at
        /// 14999, 39999 and 60500.
        /// </summary>
        private long GetEndTime(Section section, List<Section> sections)
        {
            var index = sections.IndexOf(section);
            var next = sections.ElementAtOrDefault(index + 1);

            if(next != null)
            {
                return next.MillisecondTimeStamp - 1;
            }
            else
            {
                return (long)(SecondDuration * 1000);
            }
        }
    }
}

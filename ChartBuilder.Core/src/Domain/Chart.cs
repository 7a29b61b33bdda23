/*
 * Models one chart of a song in one language: its metadata, the section list used for display, and
 * its language choices. Transpose and UpdateChords rewrite chords on the objects in Sections in
 * place, so a caller that needs the untouched arrangement keeps it and passes it in as
 * originalChart. Placeholder charts made by StubPlaceholderChart carry catalog metadata but never
 * count as expired. ResolveCopyrightText and CanUserChangeLanguage read display settings and the
 * shared App.CurrentSetlist to decide what the chart view shows, and CopyTo rebuilds the chart as
 * a subclass.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Utility;
using Chordinator.Core.Domain;

namespace ChartBuilder.Core.Domain
{
    [DebuggerDisplay("[Chart: ID={ID}, Title={Title}, Sections={Sections}, Expires={DateExpiration}]")]
    public class Chart : IIdentity<int>
    {
        /// <summary>
        /// Sections, OriginalSections and Languages start as empty lists so the loops in CopyTo and
        /// UpdateChords can run on a fresh chart; DefaultArrangementSections is left null.
        /// </summary>
        public Chart()
        {
            Sections = new List<Section>();
            OriginalSections = new List<Section>();
            Languages = new List<SongLanguage>();
        }

        public System.DateTime ExpirationDate { get; set; }

        /// <summary>
        /// Placeholders never report expired, which lets StubPlaceholderChart use DateTime.MinValue
        /// as their expiration.
        /// </summary>
        public bool HasExpired { get { return System.DateTime.UtcNow > ExpirationDate.ToUniversalTime() && !IsPlaceholder; } } //Must convert to universaltime so utcnow comparison actually compares timestamps (db dates are UTC so they need ToUniversalTime() as well)

        /// <summary>
        /// The identity is the chart-language ID, so one song in two languages gives two distinct
        /// identities.
        /// </summary>
        public int ID { get { return ChartLanguageID; } }

        public int ChartLanguageID { get; set; }
        public int LanguageID { get; set; }
        /// <summary>
        /// Empty string, not null, when Languages is null or has no entry whose ID equals
        /// LanguageID.
        /// </summary>
        public string SelectedLanguageName
        {
            get
            {
                return ResolveSelectedLanguageName();
            }
        }
        public int SongID { get; set; }
        public int LibraryID { get; set; }
        public string Title { get; set; }
        public int OriginalKeyID { get; set; }
        public decimal Bpm { get; set; }
        public string OriginalKey { get; set; }
        public List<Section> Sections { get; set; }
        public List<Section> OriginalSections { get; set; }
        public List<Section> DefaultArrangementSections { get; set; }
        public string Writers { get; set; }
        public string Copyright { get; set; }
        public string Ccli { get; set; }
        public int Version  { get; set; }
        public bool IsPlaceholder  { get; set; }
        public bool Unlockable  { get; set; }
        public bool ContentBlocked  { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string ImageURLThumb { get; set; }
        public string ImageURLFull { get; set; }
        public int TimeID {get; set;}
        public string TimeSignature {get; set;}
        public string PlaceholderArtist { get; set; }
        public string PlaceholderAlbumUrl { get; set; }
        public int PlaceholderTimeID { get; set; }
        public string PlaceholderTimeSignature { get; set; }
        public double Duration { get; set; }
        public bool HasRehearsalMix { get; set; }
        public ChartContentType ChartType { get; set; }
        public List<SongLanguage> Languages { get; set; }
        public bool DownloadFailed { get; set; }

        /// <summary>
        /// Rewrites each non-null chord on every block in place through the section's
        /// TransposeChord and skips blocks with no chord. The source key passed is always
        /// OriginalKey, whatever key the chords are currently in.
        /// </summary>
        public void UpdateChords(ChordDisplay chordDisplay, string newKey)
        {
            foreach (var section in Sections)
            {
                foreach (var line in section.Lines)
                {
                    foreach (var block in line.Blocks)
                    {
                        if (block.Chord != null)
                        {
                            block.Chord = section.TransposeChord(block.Chord, chordDisplay, section, OriginalKey, newKey);
                        }
                    }
                }
            }
        }

        // Transpose chart given a chart that is the arrangement to base off and a new key
        public void Transpose(Chart originalChart, ChordDisplay chordDisplay, string newKey)
        {
            originalChart.Clone();

            // Additional roman and number chord support
            switch (chordDisplay)
            {
                case ChordDisplay.Numerals:
                    {
                        newKey = ChordDisplayDefault.Numeral;
                        break;
                    }
                case ChordDisplay.Numbers:
                    {
                        newKey = ChordDisplayDefault.Number;
                        break;
                    }
            }

            // A null or empty key ends the call with every section unchanged.
            if (string.IsNullOrEmpty(newKey))
            {
                return;
            }

            // Each section is matched by ID against originalChart.DefaultArrangementSections, and
            // the result of Clone() on that match is the base handed to Section.Transpose. Every
            // section ID in Sections is expected to have a match there.
            foreach (var section in Sections)
            {
                var sectionDefault = originalChart.DefaultArrangementSections.FirstOrDefault(s => s.ID == section.ID).Clone();

                section.Transpose(chordDisplay, OriginalKey, newKey, sectionDefault);
            }
        }

        /// <summary>
        /// Builds a chart with IsPlaceholder set and ExpirationDate DateTime.MinValue. Artist and
        /// time go into the Placeholder* fields, not Artist, TimeID or TimeSignature. albumUrl
        /// fills both PlaceholderAlbumUrl and ImageURLFull, and a null sections argument becomes an
        /// empty list.
        /// </summary>
        public static Chart StubPlaceholderChart(int chartLanguageID,
            int version,
            string title,
            bool unlockable,
            bool contentBlocked,
            int originalKeyID,
            string originalKey,
            int languageID,
            string artist,
            string albumUrl,
            string albumUrlThumb,
            decimal bpm,
            int timeID,
            string timeSignature,
            int songID,
            bool hasRehearsalMix,
            ChartContentType chartType,
            List<Section> sections = null)
        {
            return new Chart {
                ChartLanguageID = chartLanguageID,
                Version = version,
                ExpirationDate = System.DateTime.MinValue,
                OriginalKeyID = originalKeyID,
                OriginalKey = originalKey,
                Title = title,
                IsPlaceholder = true,
                Unlockable = unlockable,
                ContentBlocked = contentBlocked,
                PlaceholderArtist = artist,
                PlaceholderAlbumUrl = albumUrl,
                ImageURLFull = albumUrl,
                ImageURLThumb = albumUrlThumb,
                LanguageID = languageID,
                Bpm = bpm,
                PlaceholderTimeID = timeID,
                PlaceholderTimeSignature = timeSignature,
                SongID = songID,
                ChartType = chartType,
                HasRehearsalMix = hasRehearsalMix,
                Sections = sections ?? new List<Section>()
            };
        }

        /// <summary>
        /// Since &amp;&amp; binds tighter than ||, the result is (isChart &amp;&amp;
        /// canAdminChange) || isDemoSetlist, so a demo setlist allows the change even for a
        /// placeholder or single-language chart. Example: a non-admin viewing a real two-language
        /// chart inside a regular setlist gets isChart true and canAdminChange false, so false.
        /// </summary>
        public bool CanUserChangeLanguage(bool isAdmin, bool isInSetlist)
        {
            bool isChart = ChartType == ChartContentType.DralalioChart && !IsPlaceholder && Languages?.Count > 1;
            // Reduces to isAdmin || !isInSetlist: only non-admins inside a setlist are blocked.
            bool canAdminChange = isAdmin || (!isAdmin && !isInSetlist);
            bool isDemoSetlist = App.CurrentSetlist?.IsDemoSetlist ?? false;

            return isChart && canAdminChange || isDemoSetlist;
        }

        public string ResolveCopyrightText(ChartCustomizations customizations)
        {
            var copyrightText = string.Empty;
            if (!string.IsNullOrWhiteSpace(Writers) || !string.IsNullOrWhiteSpace(Copyright))
            {
                // Need a LINE X PARAGRAPH pair if paging and always LINE X LINE if scrolling
                var mtIdSeperator = customizations.ChartLayout.Type == ChartLayout.Paging ? " " : "\n";
                var mtIDText = mtIdSeperator + string.Format(AppResources.MTIDText, SongID);

                copyrightText = AppResources.WritersText + ": " + Writers + "\n" + Copyright + mtIDText;
            }

            return copyrightText;
        }

        private string ResolveSelectedLanguageName()
        {
            return Languages?.FirstOrDefault(l => l.ID == LanguageID)?.Name ?? "";
        }

        /// <summary>
        /// Copies every scalar field to a new T and fills the lists made by T's constructor using
        /// SongLanguage.Copy and Section.CopyTo. OriginalSections and DefaultArrangementSections
        /// are not copied and keep their constructor values.
        /// </summary>
        public T CopyTo<T>() where T : Chart, new()
        {
            var newChart = new T();
            newChart.ChartLanguageID = this.ID;
            newChart.Album = this.Album;
            newChart.Artist = this.Artist;
            newChart.Bpm = this.Bpm;
            newChart.Ccli = this.Ccli;
            newChart.ChartType = this.ChartType;
            newChart.ContentBlocked = this.ContentBlocked;
            newChart.Copyright = this.Copyright;
            newChart.DownloadFailed = this.DownloadFailed;
            newChart.Duration = this.Duration;
            newChart.ExpirationDate = this.ExpirationDate;
            newChart.HasRehearsalMix = this.HasRehearsalMix;
            newChart.ImageURLFull = this.ImageURLFull;
            newChart.ImageURLThumb = this.ImageURLThumb;
            newChart.IsPlaceholder = this.IsPlaceholder;
            newChart.LanguageID = this.LanguageID;
            foreach (var l in this.Languages) {
                var newLanguage = l.Copy();
                newChart.Languages.Add(newLanguage);
            }
            newChart.LibraryID = this.LibraryID;
            newChart.OriginalKey = this.OriginalKey;
            newChart.OriginalKeyID = this.OriginalKeyID;
            newChart.PlaceholderAlbumUrl = this.PlaceholderAlbumUrl;
            newChart.PlaceholderArtist = this.PlaceholderArtist;
            newChart.PlaceholderTimeID = this.PlaceholderTimeID;
            newChart.PlaceholderTimeSignature = this.PlaceholderTimeSignature;
            foreach (var s in this.Sections) {
                var newSection = s.CopyTo<Section>();
                newChart.Sections.Add(newSection);
            }
            newChart.SongID = this.SongID;
            newChart.TimeID = this.TimeID;
            newChart.TimeSignature = this.TimeSignature;
            newChart.Title = this.Title;
            newChart.Unlockable = this.Unlockable;
            newChart.Version = this.Version;
            newChart.Writers = this.Writers;
            return newChart;
        }
    }
}

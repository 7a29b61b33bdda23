using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.Data;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Services;
using Xunit;

namespace ChartBuilder.Tests
{
    [Collection("App")]
    public class CoreJobsTests
    {
        public CoreJobsTests() => CoreFixture.Init();

        static ChartResultDTO ChartInG() => new ChartResultDTO
        {
            SongID = 7,
            ChartLanguageID = 70,
            Title = "Morning Song",
            OriginalKey = "G",
            Sections = new List<ChartSectionDTO>
            {
                new ChartSectionDTO { SongSectionID = 1, Title = "Verse 1", Abbreviation = "V1", Key = "G",
                    ChordPro = "[G]Morning has [C]broken\n[D]Like the first [G]morning" },
                new ChartSectionDTO { SongSectionID = 2, Title = "Chorus", Abbreviation = "C", Key = "G",
                    ChordPro = "[Em]Praise for the [D/F#]singing" },
            },
        };

        static ReferenceDataService ReferenceData() =>
            new ReferenceDataService(null, new InMemoryCacheService(), new FixedLocale("en-US"));

        [Fact]
        public void ChordProChartIsParsedIntoSectionsLinesChordsAndLyrics()
        {
            var chart = new DtoParsingService(null).ParseChart(ChartInG());

            Assert.Equal(new[] { "Verse 1", "Chorus" }, chart.Sections.Select(s => s.Name));
            var verse = chart.Sections[0];
            Assert.Equal(2, verse.Lines.Count);
            var blocks = verse.Lines[0].Blocks.Where(b => b.Chord != null).ToList();
            Assert.Equal(new[] { "G", "C" }, blocks.Select(b => b.Chord.Root));
            Assert.Equal("Morning has broken", string.Concat(verse.Lines[0].Blocks.Select(b => b.Lyric)).Trim());
            var slash = chart.Sections[1].Lines[0].Blocks.Select(b => b.Chord).Last(c => c != null);
            Assert.Equal(("D", "F#"), (slash.Root, slash.Bass));

            // a section that ends in a carriage return reads as one without it
            var endsInReturn = ChartInG();
            endsInReturn.Sections[1].ChordPro += "\r";
            Assert.Equal(chart.Sections[1].Lines[0].Blocks.Select(b => b.Lyric), new DtoParsingService(null).ParseChart(endsInReturn).Sections[1].Lines[0].Blocks.Select(b => b.Lyric));
        }

        [Fact]
        public void ChartIsTransposedToAnotherKeyAndShownWithACapo()
        {
            var chart = new DtoParsingService(null).ParseChart(ChartInG());

            chart.UpdateChords(ChordDisplay.Chords, "A");

            var roots = chart.Sections[0].Lines.SelectMany(l => l.Blocks).Where(b => b.Chord != null).Select(b => b.Chord.Root);
            Assert.Equal(new[] { "A", "D", "E", "A" }, roots);
            var slash = chart.Sections[1].Lines[0].Blocks.Select(b => b.Chord).Last(c => c != null);
            Assert.Equal(("E", "G#"), (slash.Root, slash.Bass));

            // Played in A with a capo on the 2nd fret, the shapes are those of G.
            var capoTable = new TransposerService(ReferenceData()).GetCapoTable();
            var capo = capoTable.Single(k => k.Key.Name == "A").Value.Single(c => c.Fret == 2);
            Assert.Equal("G", capo.Key);
        }

        [Fact]
        public void ReferenceDataIsLoadedFromTheShippedLists()
        {
            var referenceData = ReferenceData();

            var keys = referenceData.GetKeys();
            Assert.True(keys.IsSuccess);
            Assert.Contains(keys.Payload, k => k.Name == "Bb");
            Assert.Equal(keys.Payload.First(k => k.Name == "E").ID, referenceData.GetKey(keys.Payload.First(k => k.Name == "E").ID).ID);
            Assert.NotEmpty(referenceData.GetTimeSignatures().Payload);
            Assert.Contains(referenceData.GetSections().Payload, s => s.Title == "Chorus");
            Assert.Equal("es", new ReferenceDataService(null, new InMemoryCacheService(), new FixedLocale("es-MX")).GetCurrentLanguage().Abbreviation);
        }

        [Fact]
        public async Task SetlistIsSavedAndReadBackThroughItsRepository()
        {
            var accounts = new SignedInAccount(CoreFixture.NewAccount(11, 5));
            ISetlistRepository repository = new SetlistRepository(accounts);
            var setlist = new Setlist { ID = 301, Title = "Sunday", SetlistDate = new DateTime(2026, 12, 20), Version = 3 };
            setlist.Songs.Add(new SetlistSong { ID = 1, Title = "Morning Song", KeyID = 8 });

            await repository.SaveAsync(setlist);
            var readBack = await repository.GetAsync(301);

            Assert.Equal("Sunday", readBack.Title);
            Assert.Equal(3, readBack.Version);
            Assert.Equal("Morning Song", readBack.Songs.Single().Title);
            // Another organization of the same user keeps its own setlists.
            var otherOrganization = new SetlistRepository(new SignedInAccount(CoreFixture.NewAccount(11, 6)));
            Assert.Null(await otherOrganization.GetAsync(301, ContextType.Account));
        }
    }
}

// Stand-in for the app's backend: the song catalogue (Data/catalog.json) and the answers computed from it.
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace ChartBuilder.Server
{
    public class Named
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Bio { get; set; }
        public int ArtistID { get; set; }
        public string Released { get; set; }
    }

    public class SectionType
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public string Abbr { get; set; }
        public string Light { get; set; }
        public string Dark { get; set; }
    }

    public class ServiceType
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public bool Projected { get; set; }
        public bool Streamed { get; set; }
        public List<string[]> Times { get; set; }
    }

    public class PartCategory
    {
        public int CategoryID { get; set; }
        public string Title { get; set; }
        public List<Part> Parts { get; set; }
    }

    public class Part
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public bool AnyKey { get; set; }
    }

    public class SongSection
    {
        public int Type { get; set; }
        public string Title { get; set; }
    }

    public class Song
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public int AlbumID { get; set; }
        public string Writers { get; set; }
        public int Year { get; set; }
        public decimal Bpm { get; set; }
        public string Time { get; set; }
        public List<int> Themes { get; set; }
        public List<int> Genres { get; set; }
        public int Popularity { get; set; }
        public string Added { get; set; }
        public bool Pdf { get; set; }
        public int Version { get; set; }
        public int Status { get; set; } = 1; // 5: a placeholder, which may lack its key, tempo or time signature
        public List<string> Keys { get; set; }
        public List<SongSection> Sections { get; set; }
        public List<List<string>> Charts { get; set; }
        public Dictionary<int, List<string>> Translations { get; set; } = new Dictionary<int, List<string>>(); // language ID -> chart in the first key
        public bool HasChart => Charts.Count > 0;
    }

    public class DemoSetlist
    {
        public string Title { get; set; }
        public List<int> Songs { get; set; }
    }

    public class Catalog
    {
        public List<string> Keys { get; set; }
        public List<Named> Languages { get; set; }
        public List<Named> TimeSignatures { get; set; }
        public List<SectionType> SectionTypes { get; set; }
        public List<Named> Artists { get; set; }
        public List<Named> Albums { get; set; }
        public List<Named> Themes { get; set; }
        public List<Named> Genres { get; set; }
        public List<ServiceType> ServiceTypes { get; set; }
        public List<PartCategory> Parts { get; set; }
        public DemoSetlist DemoSetlist { get; set; }
        public List<Song> Songs { get; set; }

        public const int ChartLanguageOffset = 1000;
        static readonly string[] Notes = { "A", "A#", "B", "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#" };
        static readonly string[] FlatNotes = { "A", "Bb", "B", "C", "Db", "D", "Eb", "E", "F", "Gb", "G", "Ab" };

        public static Catalog Load(string file) =>
            JsonSerializer.Deserialize<Catalog>(File.ReadAllText(file), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

        public static DateTime Utc(string date) =>
            DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);

        // Keys, capo and time signatures

        public int KeyID(string key) => Keys.FindIndex(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase)) + 1;
        public string KeyName(int keyID) => keyID > 0 && keyID <= Keys.Count ? Keys[keyID - 1] : null;

        /// <summary>Semitone of a note or chord root above A, or -1.</summary>
        public static int Semitone(string chord)
        {
            var root = Regex.Match(chord ?? "", "^[A-G][b#]?").Value;
            var index = Array.IndexOf(Notes, root);
            return index >= 0 ? index : Array.IndexOf(FlatNotes, root);
        }

        /// <summary>
        /// For every key and fret 1 to 11, the key whose shapes sound in that key with a capo on that fret,
        /// spelled as the key list spells it.
        /// </summary>
        public IEnumerable<object> CapoList()
        {
            foreach (var key in Keys)
            {
                var minor = key.EndsWith("m");
                for (var fret = 1; fret < 12; fret++)
                {
                    var semitone = (Semitone(key) - fret + 12) % 12;
                    var shape = Keys.FirstOrDefault(k => k.EndsWith("m") == minor && Semitone(k) == semitone);
                    if (shape != null)
                        yield return new { key = shape, fret, originalKey = key };
                }
            }
        }

        public int TimeID(string time) => TimeSignatures.FirstOrDefault(t => t.Title == time)?.ID ?? 1;
        public static int BeatsPerBar(string time) => time == "3/4" ? 3 : time == "6/8" ? 2 : 4;

        // Songs and their parts

        public Song Song(int id) => Songs.FirstOrDefault(s => s.ID == id);
        public Song SongByChart(int chartLanguageID) => Song(chartLanguageID % ChartLanguageOffset) is Song s && LanguageIDs(s).Contains(chartLanguageID / ChartLanguageOffset) ? s : null;
        public static int ChartLanguageID(Song song, int languageID) => song.ID + ChartLanguageOffset * languageID;
        public static IEnumerable<int> LanguageIDs(Song song) => new[] { 1 }.Concat(song.Translations.Keys);
        public Named Album(int id) => Albums.FirstOrDefault(a => a.ID == id);
        public Named Artist(int id) => Artists.FirstOrDefault(a => a.ID == id);
        public Named ArtistOf(Song song) => Artist(Album(song.AlbumID).ArtistID);
        public SectionType Type(int id) => SectionTypes.FirstOrDefault(t => t.ID == id) ?? SectionTypes[0];
        public static int SongSectionID(Song song, int index) => song.ID * 100 + index + 1;
        public DateTime Added(Song song) => Utc(song.Added);

        /// <summary>Two bars a section at the song's tempo.</summary>
        public static double SectionSeconds(Song song) => song.Bpm == 0 ? 0 : 2 * BeatsPerBar(song.Time) * 60.0 / (double)song.Bpm;
        public static double Duration(Song song) => Math.Round(song.Sections.Count * SectionSeconds(song), 1);

        public List<SetlistSection> DefaultSections(int contentID, int contentType)
        {
            var song = contentType == 28 ? Song(contentID) : null;
            return song == null ? new List<SetlistSection>()
                : song.Sections.Select((s, i) => new SetlistSection { SongSectionID = SongSectionID(song, i), SectionID = s.Type, Order = i + 1 }).ToList();
        }

        public static string Image(string baseUrl, string kind, int id, int size) => $"{baseUrl}/media/image/{kind}-{id}-{size}.png";

        public object LanguagesOf(Song song) => LanguageIDs(song)
            .Select(id => new { languageID = id, language = Languages.First(l => l.ID == id).Name, clID = ChartLanguageID(song, id), version = song.Version }).ToList();

        public object SongDto(Song song, string baseUrl)
        {
            var album = Album(song.AlbumID);
            var artist = ArtistOf(song);
            return new
            {
                songID = song.ID, song = song.Title, artistID = artist.ID, artist = artist.Name, albumID = album.ID, album = album.Title,
                originalKeyID = KeyID(song.Keys[0]), originalKey = song.Keys[0],
                image = Image(baseUrl, "album", album.ID, 120), image2x = Image(baseUrl, "album", album.ID, 240),
                imageUrlThumb = Image(baseUrl, "album", album.ID, 120), imageUrlFull = Image(baseUrl, "album", album.ID, 600),
                languages = LanguagesOf(song), chartAvailable = song.HasChart, status = song.Status, timeID = TimeID(song.Time),
                timeSignature = song.Time, bpm = song.Bpm, duration = Duration(song), placeHolder = !song.HasChart
            };
        }

        public object ArtistDto(Named artist, string baseUrl) => new
        {
            artistID = artist.ID, artist = artist.Name,
            image = Image(baseUrl, "artist", artist.ID, 120), image2x = Image(baseUrl, "artist", artist.ID, 240),
            imageUrlThumb = Image(baseUrl, "artist", artist.ID, 120), imageUrlFull = Image(baseUrl, "artist", artist.ID, 600),
            albumCount = Albums.Count(a => a.ArtistID == artist.ID)
        };

        public object AlbumDto(Named album, string baseUrl) => new
        {
            albumID = album.ID, album = album.Title, artistID = album.ArtistID, artist = Artist(album.ArtistID).Name,
            image = Image(baseUrl, "album", album.ID, 120), image2x = Image(baseUrl, "album", album.ID, 240),
            imageHero = Image(baseUrl, "album", album.ID, 600), imageHero2x = Image(baseUrl, "album", album.ID, 1200),
            imageUrlThumb = Image(baseUrl, "album", album.ID, 120), imageUrlFull = Image(baseUrl, "album", album.ID, 600)
        };

        public object CategoryDto(Named item, string kind, string baseUrl) => new Dictionary<string, object>
        {
            [kind + "ID"] = item.ID, [kind] = item.Name,
            ["Image"] = Image(baseUrl, kind.ToLowerInvariant(), item.ID, 120), ["Image2x"] = Image(baseUrl, kind.ToLowerInvariant(), item.ID, 240),
            ["imageUrlThumb"] = Image(baseUrl, kind.ToLowerInvariant(), item.ID, 120), ["imageUrlFull"] = Image(baseUrl, kind.ToLowerInvariant(), item.ID, 600)
        };

        public IEnumerable<object> PdfList(Song song) =>
            !song.Pdf || !song.HasChart ? Enumerable.Empty<object>()
                : song.Keys.Select((k, i) => (object)new { id = song.ID * 10 + i + 1, description = $"Lead sheet in {k}", keyID = KeyID(k), key = k, part = "Lead Sheet" });

        /// <summary>
        /// The chart of a song in its original key; without chords when only the song's sections are asked for.
        /// </summary>
        public Dictionary<string, object> ChartDto(Song song, string baseUrl, bool withChords, IEnumerable<object> arrangements, int languageID = 1)
        {
            var album = Album(song.AlbumID);
            var key = song.Keys[0];
            var placeholder = !withChords || !song.HasChart;
            var sections = song.Sections.Select((s, i) =>
            {
                var type = Type(s.Type);
                return new
                {
                    songSectionID = SongSectionID(song, i), parentID = 0, title = s.Title, abbreviation = type.Abbr,
                    colorCircleLight = type.Light, colorCircleDark = type.Dark, colorText = "255,255,255", colorBg = type.Light, colorBorder = type.Dark,
                    songMapRepeat = false, songMapRepeatCount = 0, chordProRepeat = false, chordProRepeatCount = 0, mdRepeat = false, mdRepeatCount = 0,
                    rhythmOnly = false, mdNotes = "", key, keyID = KeyID(key), sectionID = s.Type,
                    chordPro = placeholder ? "" : languageID == 1 ? song.Charts[0][i] : song.Translations[languageID][i], coda = ""
                };
            }).ToList();
            var timeID = TimeID(song.Time);
            return new Dictionary<string, object>
            {
                ["songID"] = song.ID, ["chartLanguageID"] = ChartLanguageID(song, languageID), ["ClID"] = ChartLanguageID(song, languageID),
                ["libraryID"] = song.ID, ["title"] = song.Title, ["originalKeyID"] = KeyID(key), ["originalKey"] = key, ["bpm"] = song.Bpm,
                ["writers"] = song.Writers, ["copyright"] = $"Public domain ({song.Year})", ["ccli"] = "", ["version"] = song.Version,
                ["expirationDate"] = DateTime.UtcNow.AddDays(30), ["artist"] = ArtistOf(song).Name, ["album"] = album.Title,
                ["imageURLFull"] = Image(baseUrl, "album", album.ID, 600), ["imageURLThumb"] = Image(baseUrl, "album", album.ID, 120),
                ["timeSignatureID"] = timeID, ["timeID"] = timeID, ["timeSignature"] = song.Time,
                ["isPlaceholder"] = placeholder, ["placeHolder"] = placeholder, ["duration"] = Duration(song), ["hasRehearsalMix"] = song.HasChart,
                ["languages"] = LanguagesOf(song), ["pdfs"] = PdfList(song), ["arrangements"] = arrangements,
                ["sections"] = sections, ["songSections"] = sections
            };
        }

        // Search, order and paging

        public static bool Matches(string search, params string[] fields) =>
            string.IsNullOrWhiteSpace(search) || fields.Any(f => f != null && f.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase));

        public IEnumerable<Song> FindSongs(string search)
        {
            var id = Regex.Match(search ?? "", @"^song:(\d+)$");
            if (id.Success)
                return Songs.Where(s => s.ID == int.Parse(id.Groups[1].Value));
            return Songs.Where(s => Matches(search, s.Title, ArtistOf(s).Name, Album(s.AlbumID).Title, s.Writers));
        }

        /// <summary>
        /// Order 1 and 2 by popularity, 3 by name, 4 by date added; sort direction 1 ascending, 2 descending,
        /// anything else the order's natural direction (most popular, A to Z, newest first).
        /// </summary>
        public static IEnumerable<T> Order<T>(IEnumerable<T> items, int order, int direction, Func<T, int> popularity, Func<T, string> name, Func<T, DateTime> added)
        {
            return order switch
            {
                3 => direction == 2 ? items.OrderByDescending(name) : items.OrderBy(name),
                4 => direction == 1 ? items.OrderBy(added) : items.OrderByDescending(added),
                _ => direction == 1 ? items.OrderBy(popularity) : items.OrderByDescending(popularity)
            };
        }

        public int Popularity(Named artist) =>
            Songs.Where(s => Album(s.AlbumID).ArtistID == artist.ID).Sum(s => s.Popularity);
        public int AlbumPopularity(Named album) => Songs.Where(s => s.AlbumID == album.ID).Sum(s => s.Popularity);
    }
}

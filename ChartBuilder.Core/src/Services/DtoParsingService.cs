/*
 * Converts API transfer objects into domain models: catalog entries (albums, artists, genres,
 * themes, songs, library songs, languages, PDFs), full charts whose sections carry ChordPro text,
 * and annotation JSON. The shared name, ID and image fields of catalog entries go through
 * ParseSubCategory. Each section's ChordPro is parsed separately. A MalformedChordProException is
 * logged and that section gets a single error line from ResolveMalformedChordPro, so one bad
 * section does not stop the rest of the chart from loading. Of all the methods, only ParseSong
 * consults the injected account provider, to decide whether a song shows as a placeholder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Chordinator.Core;
using Chordinator.Core.Domain;
using Chordinator.Parsing;
using ChartBuilder.Core.Annotations;
using ChartBuilder.Core.API.DTO;
using ChartBuilder.Core.API.DTO.Cloud;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Utility;
using Newtonsoft.Json;
using ChartBuilder.Core.API.DTO.Dralalio;
using ChordProLine = Chordinator.Core.Domain.ChordProLine;
using Section = ChartBuilder.Core.Domain.Section;

namespace ChartBuilder.Core.Services
{
    public class DtoParsingService : IDtoParsingService
    {
        /// <summary>
        /// Supplies the current account whose subscription state decides placeholder display in
        /// ParseSong.
        /// </summary>
        private readonly IAccountProvider _accountProvider;

        public DtoParsingService(IAccountProvider accountProvider)
        {
            _accountProvider = accountProvider;
        }

        /// <summary>
        /// The album-specific artist and hero image fields are set first; the shared fields then
        /// come from ParseSubCategory.
        /// </summary>
        public ChartBuilder.Core.Domain.Album ParseAlbum(ChartBuilder.Core.API.DTO.Dralalio.AlbumDTO dto)
        {
            ChartBuilder.Core.Domain.Album album = new ChartBuilder.Core.Domain.Album()
            {
                ArtistID = dto.ArtistID,
                ArtistName = dto.ArtistName,
                ImageHeroUrl = dto.ImageHeroUrl,
                ImageHero2xUrl = dto.ImageHero2xUrl,
                ImageUrlThumb = dto.ImageUrlThumb
            };
            ParseSubCategory(album, dto);
            return album;
        }

        public ChartBuilder.Core.Domain.Artist ParseArtist(ChartBuilder.Core.API.DTO.Dralalio.ArtistDTO dto)
        {
            ChartBuilder.Core.Domain.Artist artist = new ChartBuilder.Core.Domain.Artist();
            ParseSubCategory(artist, dto);
            artist.AlbumCount = dto.AlbumCount;
            return artist;
        }

        /// <summary>
        /// Section content is filled only when the account has both app access and an active cloud
        /// subscription. Otherwise each section keeps its metadata and colors, gets empty notes,
        /// has its Lines left unassigned, and the chart stays a placeholder.
        /// </summary>
        public ChartBuilder.Core.Domain.Chart ParseCloudChart(ChartBuilder.Core.API.DTO.Cloud.CloudChartResultDTO dto, ChartBuilder.Core.Domain.Account currentAccount)
        {
            var hasAccess = currentAccount.SubscriptionState.HasAppAccess && currentAccount.SubscriptionState.HasActiveCloudSubscription;
            // ChartLanguageID and SongID both take the DTO's ID, the placeholder fields copy the
            // real artist, time signature and image, and ExpirationDate is DateTime.MaxValue, so a
            // cloud chart carries no expiry.
            var chart = new ChartBuilder.Core.Domain.Chart()
            {
                ChartLanguageID = dto.ID,
                SongID = dto.ID,
                LibraryID = dto.LibraryID,
                Artist = dto.Artist,
                TimeSignature = dto.TimeSignature,
                Bpm = dto.Bpm,
                OriginalKey = dto.OriginalKey,
                OriginalKeyID = dto.OriginalKeyID,
                Title = dto.Title,
                PlaceholderArtist = dto.Artist,
                PlaceholderTimeSignature = dto.TimeSignature,
                PlaceholderAlbumUrl = dto.ImageUrlFull,
                ChartType = ChartContentType.CloudChart,
                Version = dto.Version,
                ExpirationDate = DateTime.MaxValue,
                ImageURLFull = dto.ImageUrlFull,
                ImageURLThumb = dto.ImageUrlThumb,
                Duration = dto.Duration
            };
            // The chart counts as a placeholder until the first section with non-blank ChordPro,
            // after which the flag is no longer re-evaluated. Example: sections with ChordPro '',
            // '[C]Hello', '' give IsPlaceholder = false, while all-blank sections leave it true.
            var isPlaceholder = true;
            // The same parser instance is reused for every section of this chart.
            var parser = new ChordProParser("  ", "  ");
            foreach (var source in dto.Sections)
            {
                var section = new ChartBuilder.Core.Domain.Section()
                {
                    ID = source.ID,
                    Abbreviation = source.Abbreviation,
                    ColorBg = source.ColorBg,
                    ColorBorder = source.ColorBorder,
                    ColorCircleLight = source.ColorCircleLight,
                    ColorCircleDark = source.ColorCircleDark,
                    ColorText = source.ColorText,
                    Name = source.Title,
                    SectionID = source.SectionID
                };
                if (hasAccess)
                {
                    try
                    {
                        if (isPlaceholder)
                        {
                            isPlaceholder = string.IsNullOrWhiteSpace(source.ChordPro);
                        }
                        // Notes are assigned before parsing, so a section whose ChordPro is
                        // malformed still keeps its notes.
                        section.MDNotes = source.MdNotes;
                        section.Lines = parser.Parse(source.ChordPro);
                    }
                    catch (MalformedChordProException e)
                    {
                        App.Logger().Error(e, string.Format("ChordPro Error char[{0}] for cloud chart ID[{1}] CPro[{2}]", e.UnexpectedCharacter, chart.ID, source.ChordPro));
                        section.Lines = ResolveMalformedChordPro(e, source.ChordPro);
                    }
                }
                else
                {
                    section.MDNotes = string.Empty;
                }
                chart.Sections.Add(section);
            }
            chart.IsPlaceholder = isPlaceholder;
            return chart;
        }

        public ChartBuilder.Core.Domain.Chart ParseChart(ChartBuilder.Core.API.DTO.ChartResultDTO dto)
        {
                            // Fields are copied directly; the placeholder fields mirror the real
                            // artist, time signature and image URL.
                            ChartBuilder.Core.Domain.Chart chart = new ChartBuilder.Core.Domain.Chart()
            {
                SongID = dto.SongID,
                ChartLanguageID = dto.ChartLanguageID,
                LibraryID = dto.LibraryID,
                Title = dto.Title,
                OriginalKeyID = dto.OriginalKeyID,
                OriginalKey = dto.OriginalKey,
                Bpm = dto.Bpm,
                Writers = dto.Writers,
                Copyright = dto.Copyright,
                Ccli = dto.Ccli,
                Version = dto.Version,
                ExpirationDate = dto.ExpirationDate,
                Artist = dto.Artist,
                Album = dto.Album,
                ImageURLFull = dto.ImageURLFull,
                ImageURLThumb = dto.ImageURLThumb,
                TimeID = dto.TimeSignatureID,
                TimeSignature = dto.TimeSignature,
                IsPlaceholder = dto.IsPlaceholder,
                PlaceholderAlbumUrl = dto.ImageURLFull,
                PlaceholderArtist = dto.Artist,
                PlaceholderTimeID = dto.TimeSignatureID,
                PlaceholderTimeSignature = dto.TimeSignature,
                Duration = dto.Duration,
                HasRehearsalMix = dto.HasRehearsalMix
            };
            // Only placeholder charts are marked unlockable here.
            if (chart.IsPlaceholder)
            {
                chart.Unlockable = true;
            }
            // One parser instance is reused across all sections of this chart.
            var parser = new ChordProParser("  ", "  ");
            foreach (var sourceSection in dto.Sections)
            {
                var destinationSection = new ChartBuilder.Core.Domain.Section()
                {
                    ID = sourceSection.SongSectionID,
                    ParentID = sourceSection.ParentID,
                    Abbreviation = sourceSection.Abbreviation,
                    Name = sourceSection.Title,
                    ColorCircleLight = sourceSection.ColorCircleLight,
                    ColorCircleDark = sourceSection.ColorCircleDark,
                    ColorText = sourceSection.ColorText,
                    ColorBg = sourceSection.ColorBg,
                    ColorBorder = sourceSection.ColorBorder,
                    SongMapRepeat = sourceSection.SongMapRepeat,
                    SongMapRepeatCount = sourceSection.SongMapRepeatCount,
                    ChordProRepeat = sourceSection.ChordProRepeat,
                    ChordProRepeatCount = sourceSection.ChordProRepeatCount,
                    MdRepeat = sourceSection.MdRepeat,
                    MdRepeatCount = sourceSection.MdRepeatCount,
                    RhythmOnly = sourceSection.RhythmOnly,
                    MDNotes = sourceSection.MdNotes,
                    Key = sourceSection.Key,
                    KeyID = sourceSection.KeyID,
                    SectionID = sourceSection.SectionID
                };
                // The main ChordPro and the coda are parsed in separate try blocks. A malformed
                // coda is therefore replaced by an error line without discarding valid main lines,
                // and a malformed main text does not discard a valid coda.
                List<ChordProLine> lines;
                try
                {
                    lines = parser.Parse(sourceSection.ChordPro);
                }
                catch (MalformedChordProException ex)
                {
                    // The log records the offending character, the song ID and the raw text before
                    // falling back to an error line.
                    App.Logger().Error(ex, string.Format("ChordPro Error char[{0}] for SID[{1}] CPro[{2}]", ex.UnexpectedCharacter, dto.SongID, sourceSection.ChordPro));
                    lines = ResolveMalformedChordPro(ex, sourceSection.ChordPro);
                }
                List<ChordProLine> linesCoda;
                try
                {
                    linesCoda = parser.Parse(sourceSection.Coda);
                }
                catch (MalformedChordProException ex2)
                {
                    App.Logger().Error(ex2, $"CodaError char[{ex2.UnexpectedCharacter}] for SID[{dto.SongID}] Coda[{sourceSection.Coda}]");
                    linesCoda = ResolveMalformedChordPro(ex2, sourceSection.Coda);
                }
                // Parsed lines are appended to the Lines and CodaLines collections already present
                // on the new section.
                destinationSection.Lines.AddRange(lines);
                destinationSection.CodaLines.AddRange(linesCoda);
                chart.Sections.Add(destinationSection);
            }
            // A missing language list is only logged, as a warning, and only for non-placeholder
            // charts; it never throws.
            if (dto.Languages == null && !dto.IsPlaceholder)
            {
                App.Logger().Warn(string.Format("Expected a chart {0} to have a languages collection! {1}", dto.Title, dto.ChartLanguageID));
            }
            if (dto.Languages != null)
            {
                foreach (ChartBuilder.Core.API.DTO.Dralalio.SongLanguageDTO languageDto in dto.Languages)
                {
                    ChartBuilder.Core.Domain.SongLanguage songLanguage = new ChartBuilder.Core.Domain.SongLanguage()
                    {
                        ID = languageDto.ID,
                        Name = languageDto.Name,
                        ChartLanguageID = languageDto.ChartLanguageID,
                        Version = languageDto.Version
                    };
                    chart.Languages.Add(songLanguage);
                    // The language whose ChartLanguageID equals the chart's ID becomes the chart's
                    // LanguageID. If several match, the last one wins; if none match, LanguageID
                    // is not assigned.
                    if (chart.ID == songLanguage.ChartLanguageID)
                    {
                        chart.LanguageID = songLanguage.ID;
                    }
                }
            }
            App.Logger().Trace("Parsed [" + dto.Title + "]");
            return chart;
        }

        /// <summary>
        /// Genres carry only the shared subcategory fields.
        /// </summary>
        public ChartBuilder.Core.Domain.Genre ParseGenre(ChartBuilder.Core.API.DTO.Dralalio.GenreDTO dto)
        {
            ChartBuilder.Core.Domain.Genre genre = new ChartBuilder.Core.Domain.Genre();
            ParseSubCategory(genre, dto);
            return genre;
        }

        /// <summary>
        /// Returns null for a null DTO. Otherwise the catalog fields are copied, and
        /// ShowPlaceholder is then recomputed from the song's state and the current account.
        /// </summary>
        public ChartBuilder.Core.Domain.Song ParseSong(ChartBuilder.Core.API.DTO.Dralalio.SongDTO dto)
        {
            if (dto == null)
            {
                App.Logger().Error("DtoParsingService.ParseSong: dto is null");
                return null;
            }
            ChartBuilder.Core.Domain.Song song = new ChartBuilder.Core.Domain.Song()
            {
                ArtistID = dto.ArtistID,
                ArtistName = dto.ArtistName,
                AlbumID = dto.AlbumID,
                AlbumName = dto.AlbumName,
                ImageUrlThumb = dto.ImageUrlThumb,
                ImageUrlFull = dto.ImageUrlFull,
                OriginalKey = dto.OriginalKey,
                OriginalKeyID = dto.OriginalKeyID,
                HasChartAvailable = dto.HasChartAvailable,
                TimeID = dto.TimeID,
                TimeSignature = dto.TimeSignature,
                Bpm = dto.Bpm,
                Duration = dto.Duration,
                ShowPlaceholder = dto.ShowPlaceholder
            };
            ParseSubCategory(song, dto);
            // The status is matched through its string form; if parsing fails, Status keeps its
            // default value.
            if (System.Enum.TryParse<SongStatus>(dto.Status.ToString(), out var result))
            {
                song.Status = result;
            }
            // When the account or its subscription state is unknown, the song is forced to show as
            // a placeholder.
            if (_accountProvider?.CurrentAccount?.SubscriptionState == null)
            {
                App.Logger().Error("DtoParsingService.ParseSong: _accountProvider.CurrentAccount.SubscriptionState is null", Array.Empty<object>());
                song.ShowPlaceholder = true;
            }
            else if (!song.ShowPlaceholder)
            {
                // A DTO that already requests a placeholder keeps it. Otherwise a placeholder is
                // shown if any of these holds: no chart is available, the status is not Released,
                // or there is no active subscription. Example: a chart that is available and
                // Released but whose subscription has lapsed gives true.
                song.ShowPlaceholder = !dto.HasChartAvailable || song.Status != SongStatus.Released || !_accountProvider.CurrentAccount.SubscriptionState.HasActiveSubscription();
            }
            // A null or empty language list is skipped. Null entries inside the list are logged
            // and left out, so the rest of the song still parses.
            if (dto.Languages?.Count > 0)
            {
                foreach (var language in dto.Languages)
                {
                    if (language != null)
                    {
                        var songLanguage = ParseSongLanguage(language);
                        song.Languages.Add(songLanguage);
                    }
                    else
                    {
                        App.Logger().Error(string.Format("Song ID {0} contains a null language value", dto.ID));
                    }
                }
            }
            return song;
        }

        /// <summary>
        /// Maps a language DTO field for field; ParseSong calls this only for non-null entries.
        /// </summary>
        public ChartBuilder.Core.Domain.SongLanguage ParseSongLanguage(ChartBuilder.Core.API.DTO.Dralalio.SongLanguageDTO songLanguage)
        {
            return new ChartBuilder.Core.Domain.SongLanguage()
            {
                ChartLanguageID = songLanguage.ChartLanguageID,
                ID = songLanguage.ID,
                Name = songLanguage.Name,
                Version = songLanguage.Version
            };
        }

        public ChartBuilder.Core.Domain.Theme ParseTheme(ChartBuilder.Core.API.DTO.Dralalio.ThemeDTO dto)
        {
            ChartBuilder.Core.Domain.Theme theme = new ChartBuilder.Core.Domain.Theme();
            ParseSubCategory(theme, dto);
            return theme;
        }

        /// <summary>
        /// Maps catalog fields onto the library song, renaming some of them (ArtistName to Artist,
        /// OriginalKeyID to KeyID) and converting the API content type with AsChartContentType.
        /// </summary>
        public ChartBuilder.Core.Domain.LibrarySong ParseLibrarySong(ChartBuilder.Core.API.DTO.Dralalio.LibrarySongDTO dto)
        {
            ChartBuilder.Core.Domain.LibrarySong librarySong = new ChartBuilder.Core.Domain.LibrarySong()
            {
                ID = dto.ID,
                ChartLanguageID = dto.ChartLanguageID,
                OriginalLanguageID = dto.OriginalLanguageID,
                Name = dto.Name,
                ImageUrlFull = dto.ImageUrlFull,
                ImageUrlThumb = dto.ImageUrlThumb,
                ArtistID = dto.ArtistID,
                Artist = dto.ArtistName,
                AlbumID = dto.AlbumID,
                Album = dto.AlbumName,
                KeyID = dto.OriginalKeyID,
                OriginalKey = dto.OriginalKey,
                HasChartAvailable = dto.HasChartAvailable,
                ShowPlaceholder = dto.ShowPlaceholder,
                Purchased = dto.Purchased,
                TimeSignature = dto.TimeSignature,
                Bpm = dto.Bpm,
                ContentType = dto.ContentType.AsChartContentType(),
                Duration = dto.Duration
            };
            // Uses the same status rule as ParseSong: an unparseable status leaves the default.
            if (System.Enum.TryParse<SongStatus>(dto.Status.ToString(), out var result))
            {
                librarySong.Status = result;
            }
            return librarySong;
        }

        /// <summary>
        /// Deserializes a JSON array of annotations, using JsonAnnotationConverter to build each
        /// Annotation. A JSON value of null becomes an empty sequence, so callers can enumerate the
        /// result without a null check; malformed JSON is not caught and throws from Json.NET.
        /// </summary>
        public IEnumerable<Annotation> ParseAnnotations(string annotation)
        {
            var result = JsonConvert.DeserializeObject<IEnumerable<Annotation>>(annotation, new JsonSerializerSettings()
            {
                Converters = {
                    new Converters.JsonAnnotationConverter()
                }
            });
            if (result == null)
            {
                result = Enumerable.Empty<Annotation>();
            }
            return result;
        }

        /// <summary>
        /// The library ID and content type come from the caller, since they are not read from the
        /// list item DTO.
        /// </summary>
        public ChartBuilder.Core.Domain.Pdf ParsePdf(ChartBuilder.Core.API.DTO.PdfListItemDTO dto, int libraryID, ChartBuilder.Core.Enum.ChartContentType contentType)
        {
            return new ChartBuilder.Core.Domain.Pdf()
            {
                ID = dto.ID,
                LibraryID = libraryID,
                ContentType = contentType,
                Description = dto.Description,
                KeyID = dto.KeyID,
                Key = dto.Key,
                Part = dto.Part
            };
        }

        /// <summary>
        /// Copies the ID, the name and the thumbnail and full image URLs shared by albums, artists,
        /// genres, themes and songs.
        /// </summary>
        private void ParseSubCategory(ChartBuilder.Core.Domain.Subcategory subcategory, ChartBuilder.Core.API.DTO.Dralalio.ISubcategoryDTO dto)
        {
            subcategory.ID = dto.ID;
            subcategory.Name = dto.Name;
            subcategory.ImageUrlThumb = dto.ImageUrlThumb;
            subcategory.ImageUrlFull = dto.ImageUrlFull;
        }

        /// <summary>
        /// Replaces a section's content with a one-element list holding an error line built from
        /// the raw ChordPro text.
        /// </summary>
        private List<ChordProLine> ResolveMalformedChordPro(MalformedChordProException ex, string chordPro)
        {
            var lookHereLine = new ChordProLine().AsMalformedChordProErrorLine(chordPro);
            var list = new List<ChordProLine> { lookHereLine };
            return list;
        }
    }
}

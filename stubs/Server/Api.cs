// Stand-in for the app's backend: the POST endpoints under /chartbuilder/v4 and /chartbuilder/rehearsalMix, answered from the store and the catalogue.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace ChartBuilder.Server
{
    public class Call
    {
        public Req R;
        public string Base;
        public Session Session;
        public User User;
        public Membership Member;
        public Organization Org;
        public Subscription Sub => User.Subscription;
    }

    public class Api
    {
        readonly Store _store;
        readonly Catalog _catalog;
        readonly string _deviceIP;
        readonly int _syncPort;
        static readonly byte[] _secret = RandomNumberGenerator.GetBytes(32);

        public Api(Store store, Catalog catalog, string deviceIP, int syncPort)
        {
            _store = store;
            _catalog = catalog;
            _deviceIP = deviceIP;
            _syncPort = syncPort;
        }

        /// <summary>Path (after /chartbuilder) → whether a token is needed, and the handler.</summary>
        public Dictionary<string, (bool Auth, Func<Call, object> Handle)> Routes() => new(StringComparer.OrdinalIgnoreCase)
        {
            ["/v4/authenticate"] = (false, Authenticate),
            ["/v4/authenticate/register"] = (false, Register),
            ["/v4/authenticate/organizationChange"] = (true, OrganizationChange),
            ["/v4/authenticate/promote"] = (true, Promote),
            ["/v4/logout"] = (true, Logout),
            ["/v4/sos"] = (false, Sos),
            ["/v4/dralalio/subscription"] = (true, c => Program.Ok(SubscriptionFields(c))),
            ["/v4/subscription/apple/receipt"] = (false, c => Program.Fail(3, "The receipt could not be verified.")),
            ["/v4/charts/keylist"] = (true, c => Program.Ok(new { keys = _catalog.Keys.Select(k => new { keyID = _catalog.KeyID(k), title = k }) })),
            ["/v4/charts/capolist"] = (true, c => Program.Ok(new { capoList = _catalog.CapoList() })),
            ["/v4/setlist/servicetypes"] = (true, ServiceTypes),
            ["/v4/dralalio/topsongs"] = (true, c => Program.Ok(new { songs = TopSongs(false).Take(18).Select(s => _catalog.SongDto(s, c.Base)) })),
            ["/v4/dralalio/newreleases"] = (true, c => Program.Ok(new { songs = NewReleases(false).Take(18).Select(s => _catalog.SongDto(s, c.Base)) })),
            ["/v4/dralalio/discovery"] = (true, Discovery),
            ["/v4/search"] = (true, Search),
            ["/v4/search/songs"] = (true, Songs),
            ["/v4/search/artists"] = (true, Artists),
            ["/v4/search/albums"] = (true, Albums),
            ["/v4/album/details"] = (true, AlbumDetails),
            ["/v4/search/themes"] = (true, c => Categories(c, _catalog.Themes, "Theme", "themes")),
            ["/v4/search/genres"] = (true, c => Categories(c, _catalog.Genres, "Genre", "genres")),
            ["/v4/library"] = (true, Library),
            ["/v4/charts/list"] = (true, PurchasedCharts),
            ["/v4/charts/details"] = (true, ChartDetails),
            ["/v4/charts/download"] = (true, DemoChart),
            ["/v4/charts/request"] = (true, RequestChart),
            ["/v4/charts/requestNew"] = (true, RequestNewChart),
            ["/v4/pdfChart/list"] = (true, PdfList),
            ["/v4/pdfChart/download"] = (true, PdfDownload),
            ["/v4/cloud"] = (true, c => Program.Ok(new { charts = c.User.CloudCharts.Select(CloudLite) })),
            ["/v4/cloud/details"] = (true, CloudDetails),
            ["/v4/setlist/list"] = (true, SetlistList),
            ["/v4/setlist"] = (true, GetSetlist),
            ["/v4/setlist/create"] = (true, CreateSetlist),
            ["/v4/setlist/copy"] = (true, CopySetlist),
            ["/v4/setlist/save"] = (true, SaveSetlist),
            ["/v4/setlist/delete"] = (true, DeleteSetlist),
            ["/v4/setlist/demo"] = (true, c => Program.Ok(SetlistDto(_store.DemoSetlist(), c))),
            ["/v4/setlist/people"] = (true, SetlistPeople),
            ["/v4/setlist/updatepeople"] = (true, UpdateSetlistPeople),
            ["/v4/setlist/notifypeople"] = (true, NotifySetlistPeople),
            ["/v4/arrangement/list"] = (true, ArrangementList),
            ["/v4/arrangement/details"] = (true, ArrangementDetails),
            ["/v4/arrangement/save"] = (true, SaveArrangement),
            ["/v4/arrangement/delete"] = (true, DeleteArrangement),
            ["/v4/annotation/list"] = (true, AnnotationList),
            ["/v4/annotation/details"] = (true, c => FindAnnotation(c) is Annotation a ? Program.Ok(AnnotationDto(a)) : Program.Fail(3, "Annotation not found.")),
            ["/v4/annotation/create"] = (true, CreateAnnotation),
            ["/v4/annotation/update"] = (true, UpdateAnnotation),
            ["/v4/annotation/delete"] = (true, DeleteAnnotation),
            ["/v4/annotation/rename"] = (true, RenameAnnotation),
            ["/v4/annotation/duplicate"] = (true, DuplicateAnnotation),
            ["/rehearsalMix/player"] = (true, Player),
            ["/rehearsalMix/play"] = (true, Play),
            ["/v4/playbacksync"] = (true, DiscoverDevices),
        };

        // Accounts

        JsonObject Authenticate(Call c)
        {
            var user = _store.FindUser(c.R.Str("username"));
            if (user == null || Store.Hash(c.R.Str("password") ?? "", user.Salt) != user.PasswordHash)
                return Program.Fail(0, "The username or password is incorrect.");
            var reply = AuthResult(_store.NewSession(user, c.R.Str("deviceIdentifier")));
            // A member of several organizations chooses one; defaultOrgResult is the answer for the default one.
            if (_store.Data.Memberships.Count(m => m.UserID == user.ID) > 1)
                reply["type"] = 2;
            return reply;
        }

        JsonObject Register(Call c)
        {
            var r = c.R;
            string userName = r.Str("username"), password = r.Str("password"), email = r.Str("email");
            string firstName = r.Str("firstName"), lastName = r.Str("lastName"), organization = r.Str("organization");
            var individual = r.Bool("isIndividual", "individual");
            if (new[] { userName, firstName, lastName, email }.Any(string.IsNullOrWhiteSpace))
                return Program.Fail(3, "Please fill in every field.", 1);
            if (!email.Contains('@'))
                return Program.Fail(3, "Please enter a valid e-mail address.");
            if ((password ?? "").Length < 6)
                return Program.Fail(3, "The password needs at least 6 characters.");
            if (_store.FindUser(userName) != null || _store.FindUser(email) != null)
                return Program.Fail(3, "An account with this username or e-mail address already exists.");
            var user = _store.AddUser(userName.Trim(), password, firstName.Trim(), lastName.Trim(), email.Trim());
            _store.AddOrganization(user, individual ? user.Name : string.IsNullOrWhiteSpace(organization) ? user.Name + " Team" : organization.Trim(), individual);
            return AuthResult(_store.NewSession(user, r.Str("deviceIdentifier")));
        }

        JsonObject OrganizationChange(Call c)
        {
            var customerID = c.R.Int("customerID", "organizationID");
            if (_store.Membership(c.User.ID, customerID) == null)
                return Program.Fail(4, "You are not a member of this organization.");
            c.Session.CustomerID = c.User.DefaultCustomerID = customerID;
            return AuthResult(c.Session);
        }

        JsonObject Promote(Call c)
        {
            var org = _store.AddOrganization(c.User, c.User.Name + " Team", false);
            c.Session.CustomerID = org.CustomerID;
            return AuthResult(c.Session);
        }

        JsonObject Logout(Call c)
        {
            _store.Data.Sessions.Remove(c.Session);
            // The device's token is no longer valid: the app logs out locally on this answer.
            return Program.Fail(0, "");
        }

        JsonObject Sos(Call c)
        {
            var email = c.R.Str("email");
            if (string.IsNullOrWhiteSpace(c.R.Str("sos")) || (string.IsNullOrWhiteSpace(email) && c.User == null))
                return Program.Fail(3, "Please describe the problem and give an e-mail address.", 1);
            _store.Data.Requests.Add(new Request { Kind = "help", UserID = c.User?.ID ?? 0, Text = $"{email}\n{c.R.Str("sos")}", Date = DateTime.UtcNow });
            return Program.Ok(new { message = "Thank you, your request has been sent." });
        }

        JsonObject AuthResult(Session session)
        {
            var c = Program.CallFor(_store, session);
            var result = SubscriptionFields(c);
            var fields = new
            {
                token = session.Token, hash = session.Token, userID = c.User.ID, firstName = c.User.FirstName, lastName = c.User.LastName,
                userAccessID = c.Member?.UserAccessID ?? 0, userAvatarUrl = "", organizationTitle = c.Org?.Title, organizationAvatarUrl = "",
                allowPinnedSetlist = c.Member?.RoleID <= 2, defaultOrgResult = 1
            };
            foreach (var field in Program.Node(fields).AsObject().ToList())
                result[field.Key] = field.Value?.DeepClone();
            return Program.Ok(result);
        }

        JsonObject SubscriptionFields(Call c)
        {
            var s = c.Sub;
            var roleID = c.Member?.RoleID ?? 8;
            var organizations = _store.Data.Memberships.Where(m => m.UserID == c.User.ID).Select(m => _store.Org(m.CustomerID))
                .Select(o => new { customerID = o.CustomerID, title = o.Title, avatarUrl = "", ownerUserID = o.OwnerUserID });
            return Program.Node(new
            {
                customerID = c.Org?.CustomerID ?? 0, userName = c.User.UserName, siteID = 1,
                chartBuilderLicenseID = s.ChartBuilderLicenseID, chartBuilderLicenseSubscriptionType = s.ChartBuilderLicenseID == 0 ? 0 : 3,
                chartBuilderDateExpiration = s.ChartBuilderDateExpiration,
                chartBuilderIndividualSubscriptionID = s.IndividualSubscriptionID, chartBuilderIndividualDateInactive = s.IndividualDateInactive,
                chartBuilderIndividualSubscriptionType = s.IndividualSubscriptionID == 0 ? 0 : 3,
                dralalioSubscriptionID = s.DralalioSubscriptionID, dralalioSubscriptionType = s.DralalioSubscriptionID == 0 ? 0 : 3,
                dralalioDateInactive = s.DralalioDateInactive, organizations,
                rehearsalMixLicenseID = s.RehearsalMixLicenseID, rehearsalMixDateExpiration = s.RehearsalMixDateExpiration,
                hasCloud = s.HasCloud, chartPro = false, cloudDateExpiration = s.CloudDateExpiration, individual = c.Org?.Individual ?? true,
                cloudType = s.CloudType, isAdmin = roleID == 1, roleID, countryID = 1, restricted = false, ownerUserID = c.Org?.OwnerUserID ?? 0,
                @internal = c.User.Internal, churchStreamingLicense = false, churchStreamingLicenseDateExpiration = DateTime.MinValue
            }).AsObject();
        }

        JsonObject ServiceTypes(Call c)
        {
            var day = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var times = _catalog.ServiceTypes.SelectMany(t => t.Times.Select((time, i) => new
            {
                id = t.ID * 10 + i + 1, serviceTypeID = t.ID, startTime = day + TimeSpan.Parse(time[0]), endTime = day + TimeSpan.Parse(time[1])
            }));
            return Program.Ok(new { serviceTypes = _catalog.ServiceTypes.Select(t => new { id = t.ID, title = t.Title, projected = t.Projected, streamed = t.Streamed }), serviceTimes = times });
        }

        // Catalogue

        IEnumerable<Song> TopSongs(bool onlyWithCharts) => _catalog.Songs.Where(s => !onlyWithCharts || s.HasChart).OrderByDescending(s => s.Popularity);
        IEnumerable<Song> NewReleases(bool onlyWithCharts) => _catalog.Songs.Where(s => !onlyWithCharts || s.HasChart).OrderByDescending(_catalog.Added).ThenBy(s => s.ID);

        JsonObject Discovery(Call c)
        {
            var r = c.R;
            var onlyWithCharts = r.Bool("onlyWithCharts");
            return Program.Ok(new
            {
                topSongs = TopSongs(onlyWithCharts).Take(r.Int("topSongsCount", 18)).Select(s => _catalog.SongDto(s, c.Base)),
                newReleases = NewReleases(onlyWithCharts).Take(r.Int("newReleasesCount", 18)).Select(s => _catalog.SongDto(s, c.Base)),
                topArtists = _catalog.Artists.OrderByDescending(_catalog.Popularity).Take(r.Int("topArtistsCount", 18)).Select(a => _catalog.ArtistDto(a, c.Base)),
                topAlbums = _catalog.Albums.OrderByDescending(_catalog.AlbumPopularity).Take(r.Int("topAlbumsCount", 18)).Select(a => _catalog.AlbumDto(a, c.Base))
            });
        }

        JsonObject Search(Call c)
        {
            var text = c.R.Str("search", "searchText", "query", "text");
            return Program.Ok(new
            {
                artists = _catalog.Artists.Where(a => Catalog.Matches(text, a.Name)).Select(a => _catalog.ArtistDto(a, c.Base)),
                albums = _catalog.Albums.Where(a => Catalog.Matches(text, a.Title, _catalog.Artist(a.ArtistID).Name)).Select(a => _catalog.AlbumDto(a, c.Base)),
                songs = _catalog.FindSongs(text).OrderByDescending(s => s.Popularity).Select(s => _catalog.SongDto(s, c.Base))
            });
        }

        JsonObject Songs(Call c)
        {
            var r = c.R;
            int? albumID = r.IntOrNull("albumID"), artistID = r.IntOrNull("artistID"), themeID = r.IntOrNull("themeID"), genreID = r.IntOrNull("genreID");
            var songs = _catalog.FindSongs(r.Str("search")).Where(s =>
                (albumID == null || s.AlbumID == albumID) && (artistID == null || _catalog.Album(s.AlbumID).ArtistID == artistID)
                && (themeID == null || s.Themes.Contains(themeID.Value)) && (genreID == null || s.Genres.Contains(genreID.Value))
                && (!r.Bool("onlyWithCharts") || s.HasChart));
            songs = Catalog.Order(songs, r.Int("order", "searchOrder"), r.Int("sortDirection"), s => s.Popularity, s => s.Title, _catalog.Added);
            return Program.Page(r, 50, "songs", songs.Select(s => _catalog.SongDto(s, c.Base)));
        }

        JsonObject Artists(Call c)
        {
            var artists = _catalog.Artists.Where(a => Catalog.Matches(c.R.Str("search"), a.Name));
            artists = Catalog.Order(artists, c.R.Int("order", "searchOrder"), c.R.Int("sortDirection"), _catalog.Popularity, a => a.Name, a => _catalog.Albums.Where(b => b.ArtistID == a.ID).Select(b => Catalog.Utc(b.Released)).DefaultIfEmpty().Max());
            return Program.Page(c.R, 30, "artists", artists.Select(a => _catalog.ArtistDto(a, c.Base)));
        }

        JsonObject Albums(Call c)
        {
            var artistID = c.R.IntOrNull("artistID");
            var albums = _catalog.Albums.Where(a => (artistID == null || a.ArtistID == artistID) && Catalog.Matches(c.R.Str("search"), a.Title, _catalog.Artist(a.ArtistID).Name));
            albums = Catalog.Order(albums, c.R.Int("searchOrder", "order"), c.R.Int("sortDirection"), _catalog.AlbumPopularity, a => a.Title, a => Catalog.Utc(a.Released));
            return Program.Page(c.R, 30, "albums", albums.Select(a => _catalog.AlbumDto(a, c.Base)));
        }

        JsonObject AlbumDetails(Call c)
        {
            var album = _catalog.Album(c.R.Int("albumID"));
            if (album == null)
                return Program.Fail(3, "Album not found.");
            var artist = _catalog.Artist(album.ArtistID);
            var songs = _catalog.Songs.Where(s => s.AlbumID == album.ID).Select((s, i) => new
            {
                songID = s.ID, order = i + 1, title = s.Title, duration = Catalog.Duration(s), languages = _catalog.LanguagesOf(s),
                originalKeyID = _catalog.KeyID(s.Keys[0]), originalKey = s.Keys[0], bpm = s.Bpm, timeSignature = s.Time, status = s.Status,
                chartAvailable = s.HasChart, placeHolder = !s.HasChart
            });
            return Program.Ok(new
            {
                albumID = album.ID, title = album.Title, artist = artist.Name, artistBio = artist.Bio,
                imageURLThumb = Catalog.Image(c.Base, "album", album.ID, 120), imageURLFull = Catalog.Image(c.Base, "album", album.ID, 600), songs
            });
        }

        JsonObject Categories(Call c, List<Named> items, string kind, string listName) =>
            Program.Page(c.R, 30, listName, items.Where(i => Catalog.Matches(c.R.Str("search"), i.Name)).OrderBy(i => i.Name).Select(i => _catalog.CategoryDto(i, kind, c.Base)));

        /// <summary>
        /// The account's library: catalogue songs used in its organization's setlists or bought, and its cloud charts.
        /// Filter 1 all, 2 bought, 3 cloud.
        /// </summary>
        JsonObject Library(Call c)
        {
            var r = c.R;
            var filter = r.Int("filter", "libraryFilterType");
            var used = _store.Data.Setlists.Where(s => s.CustomerID == c.Org?.CustomerID).SelectMany(s => s.Songs).Where(s => s.ContentType == 28).Select(s => s.ContentID);
            var songIDs = filter == 2 ? c.User.PurchasedSongIDs : filter == 3 ? new List<int>() : used.Concat(c.User.PurchasedSongIDs).Distinct().ToList();
            var songs = _catalog.Songs.Where(s => songIDs.Contains(s.ID) && Catalog.Matches(r.Str("search"), s.Title, _catalog.ArtistOf(s).Name)).Select(s =>
            {
                var album = _catalog.Album(s.AlbumID);
                return (Name: s.Title, Popularity: s.Popularity, Added: _catalog.Added(s), Dto: (object)new
                {
                    contentID = s.ID, chartLanguageID = s.ID + Catalog.ChartLanguageOffset, originalLanguageID = 1, contentType = 28, song = s.Title,
                    artistID = album.ArtistID, artist = _catalog.ArtistOf(s).Name, albumID = album.ID, album = album.Title,
                    keyID = _catalog.KeyID(s.Keys[0]), key = s.Keys[0], chartAvailable = s.HasChart, status = s.Status, placeHolder = !s.HasChart || !c.Sub.HasContent,
                    purchased = c.User.PurchasedSongIDs.Contains(s.ID), timeSignature = s.Time, bpm = s.Bpm,
                    imageUrlThumb = Catalog.Image(c.Base, "album", album.ID, 120), imageUrlFull = Catalog.Image(c.Base, "album", album.ID, 600), duration = Catalog.Duration(s)
                });
            });
            var cloud = filter == 2 ? Enumerable.Empty<CloudChart>() : c.User.CloudCharts.Where(x => Catalog.Matches(r.Str("search"), x.Title, x.Artist));
            var items = songs.Concat(cloud.Select(x => (Name: x.Title, Popularity: 0, Added: x.DateCreation, Dto: (object)new
            {
                contentID = x.ID, chartLanguageID = x.ID, originalLanguageID = 1, contentType = 18, song = x.Title, artistID = 0, artist = x.Artist, albumID = 0, album = "",
                keyID = _catalog.KeyID(x.Key), key = x.Key, chartAvailable = true, status = 1, placeHolder = false, purchased = false,
                timeSignature = x.TimeSignature, bpm = x.Bpm, imageUrlThumb = Catalog.Image(c.Base, "cloud", x.ID, 120), imageUrlFull = Catalog.Image(c.Base, "cloud", x.ID, 600), duration = 0
            })));
            items = Catalog.Order(items, r.Int("order", "searchOrder"), r.Int("sortDirection"), i => i.Popularity, i => i.Name, i => i.Added);
            return Program.Page(r, 50, "songs", items.Select(i => i.Dto));
        }

        JsonObject PurchasedCharts(Call c) => Program.Ok(new
        {
            charts = c.User.PurchasedSongIDs.Select(_catalog.Song).Where(s => s != null).Select(s => new
            {
                songID = s.ID, title = s.Title, artist = _catalog.ArtistOf(s).Name, albumUrl = Catalog.Image(c.Base, "album", s.AlbumID, 600),
                datePurchased = (DateTime?)null, playOfTheWeekExpiration = (DateTime?)null, version = s.Version,
                originalKey = s.Keys[0], originalKeyID = _catalog.KeyID(s.Keys[0]), showPlaceholder = !s.HasChart, languages = _catalog.LanguagesOf(s)
            })
        });

        IEnumerable<object> ArrangementItems(Call c, int libraryID) =>
            _store.Data.Arrangements.Where(a => a.CustomerID == c.Org?.CustomerID && a.LibraryID == libraryID)
                .Select(a => new { arrangementID = a.ID, arrangement = a.Title, version = a.Version });

        /// <summary>
        /// By ClID the chart itself, which needs a content subscription; by songID the song's sections without
        /// chords, as placeholders use them.
        /// </summary>
        JsonObject ChartDetails(Call c)
        {
            var clID = c.R.Int("ClID", "chartLanguageID");
            var song = clID > 0 ? _catalog.SongByChart(clID) : _catalog.Song(c.R.Int("songID"));
            if (song == null)
                return Program.Fail(3, "Chart not found.");
            if (clID > 0 && song.HasChart && !c.Sub.HasContent)
                return Program.Fail(6, "A content subscription is needed to view this chart.");
            return Program.Ok(_catalog.ChartDto(song, c.Base, clID > 0, ArrangementItems(c, song.ID), Math.Max(1, clID / Catalog.ChartLanguageOffset)));
        }

        /// <summary>The demo setlist's charts come whole to every account.</summary>
        JsonObject DemoChart(Call c)
        {
            var demo = _store.DemoSetlist();
            var setlistSong = demo.Songs.FirstOrDefault(s => s.ID == c.R.Int("setlistSongID"));
            var song = _catalog.Song(c.R.Int("songID"));
            if (setlistSong == null || song == null || setlistSong.ContentID != song.ID)
                return Program.Fail(4, "This chart is not part of the demo setlist.");
            return Program.Ok(_catalog.ChartDto(song, c.Base, true, Enumerable.Empty<object>()));
        }

        JsonObject RequestChart(Call c)
        {
            var song = _catalog.Song(c.R.Int("songID"));
            if (song == null)
                return Program.Fail(3, "Song not found.");
            _store.Data.Requests.Add(new Request { Kind = "chart", UserID = c.User.ID, SongID = song.ID, Text = song.Title, Date = DateTime.UtcNow });
            return Program.Ok(new { message = $"Your request for {song.Title} has been recorded." });
        }

        JsonObject RequestNewChart(Call c)
        {
            string title = c.R.Str("title"), artist = c.R.Str("artist");
            if (string.IsNullOrWhiteSpace(title) || string.IsNullOrWhiteSpace(artist))
                return Program.Fail(3, "Please give the song's title and artist.", 1);
            _store.Data.Requests.Add(new Request { Kind = "newChart", UserID = c.User.ID, Text = $"{title} | {artist} | {c.R.Str("album")}", Date = DateTime.UtcNow });
            return Program.Ok(new { message = $"Your request for {title} has been recorded." });
        }

        JsonObject PdfList(Call c)
        {
            var song = _catalog.Song(c.R.Int("libraryID"));
            return Program.Ok(new { pdfs = song == null ? Enumerable.Empty<object>() : _catalog.PdfList(song) });
        }

        JsonObject PdfDownload(Call c)
        {
            var pdfID = c.R.Int("pdfID", "id");
            var song = _catalog.Song(pdfID / 10);
            if (song == null || !song.Pdf || pdfID % 10 < 1 || pdfID % 10 > song.Charts.Count)
                return Program.Fail(3, "Sheet music not found.");
            if (!c.Sub.HasContent)
                return Program.Fail(6, "A content subscription is needed for sheet music.");
            return Program.Ok(new { pdfChartUrl = Signed(c.Base, $"/media/pdf/{pdfID}.pdf") });
        }

        object CloudLite(CloudChart x) => new
        {
            cloudID = x.ID, version = x.Version, title = x.Title, artist = x.Artist, album = "", imageUrlThumb = "", imageUrlFull = "",
            originalKeyID = _catalog.KeyID(x.Key), originalKey = x.Key, dateCreation = x.DateCreation, placeHolder = x.Sections.All(s => string.IsNullOrWhiteSpace(s[1])),
            bpm = x.Bpm, timeSignature = x.TimeSignature
        };

        JsonObject CloudDetails(Call c)
        {
            var id = c.R.Int("cloudID", "id");
            var x = _store.Data.Users.SelectMany(u => u.CloudCharts).FirstOrDefault(x => x.ID == id);
            if (x == null || (!c.User.CloudCharts.Contains(x) && !OrgUsesContent(c, id, 18)))
                return Program.Fail(3, "Cloud chart not found.");
            return Program.Ok(new
            {
                cloudID = x.ID, libraryID = x.ID, title = x.Title, artist = x.Artist, timeSignature = x.TimeSignature, originalKeyID = _catalog.KeyID(x.Key),
                originalKey = x.Key, bpm = x.Bpm, version = x.Version, imageUrlFull = "", imageUrlThumb = "", duration = 0,
                sections = x.Sections.Select((s, i) => new
                {
                    songSectionID = x.ID * 100 + i + 1, title = s[0], abbreviation = s[0].Substring(0, 1), chordPro = s[1], colorCircleLight = "74,144,217",
                    colorCircleDark = "44,95,153", colorText = "255,255,255", colorBg = "74,144,217", colorBorder = "44,95,153", mdNotes = "", sectionID = 1
                }),
                pdfs = Array.Empty<object>(), arrangements = ArrangementItems(c, x.ID)
            });
        }

        bool OrgUsesContent(Call c, int contentID, int contentType) =>
            _store.Data.Setlists.Any(s => s.CustomerID == c.Org?.CustomerID && s.Songs.Any(x => x.ContentID == contentID && x.ContentType == contentType));

        // Setlists

        JsonObject SetlistList(Call c)
        {
            var r = c.R;
            DateTime start = r.Date("startDate", "start") ?? DateTime.MinValue, end = r.Date("endDate", "end") ?? DateTime.MaxValue;
            var setlists = _store.Data.Setlists.Where(s => s.CustomerID == c.Org?.CustomerID && (s.Pinned || (s.Date >= start && s.Date <= end))
                                                           && Catalog.Matches(r.Str("search"), s.Title, s.Tag, s.Description))
                .OrderByDescending(s => s.Pinned).ThenBy(s => s.Date);
            return Program.Ok(new { setlists = setlists.Select(s => SetlistLite(s, c)), roleID = c.Member?.RoleID ?? 8 });
        }

        object SetlistLite(Setlist s, Call c)
        {
            var songs = s.Songs.OrderBy(x => x.Order).Select(x => (Song: x, Info: SongInfo(x, c.Base))).ToList();
            var people = _store.Data.Memberships.Where(m => s.People.Contains(m.UserAccessID)).Select(m => _store.UserByID(m.UserID));
            return new
            {
                setlistID = s.ID, title = s.Title, dateSetlist = s.Date, version = s.Version, songCount = songs.Count, duration = songs.Sum(x => x.Info.Duration),
                pinned = s.Pinned, comment = s.Comment,
                songs = songs.Select(x => new { setlistSongID = x.Song.ID, song = x.Info.Title, albumUrl = x.Info.Image, version = x.Info.Version, languageID = 1, imageUrlThumb = x.Info.Thumb, imageUrlFull = x.Info.Image }),
                members = people.Select(u => new { imageUrl = Catalog.Image(c.Base, "avatar", u.ID, 120), name = u.Name, imageUrlThumb = Catalog.Image(c.Base, "avatar", u.ID, 120), imageUrlFull = Catalog.Image(c.Base, "avatar", u.ID, 600) }),
                projected = s.Projected, streamed = s.Streamed, reported = false, serviceTypeID = s.ServiceTypeID
            };
        }

        record Info(string Title, string Artist, int ArtistID, int AlbumID, string Album, string Key, decimal Bpm, string Time, double Duration, int Version, bool HasChart, string Thumb, string Image);

        Info SongInfo(SetlistSong x, string baseUrl)
        {
            if (x.ContentType == 28 && _catalog.Song(x.ContentID) is Song s)
            {
                var album = _catalog.Album(s.AlbumID);
                return new Info(s.Title, _catalog.ArtistOf(s).Name, album.ArtistID, album.ID, album.Title, s.Keys[0], s.Bpm, s.Time, Catalog.Duration(s), s.Version,
                    s.HasChart, Catalog.Image(baseUrl, "album", album.ID, 120), Catalog.Image(baseUrl, "album", album.ID, 600));
            }
            var cloud = _store.Data.Users.SelectMany(u => u.CloudCharts).FirstOrDefault(y => y.ID == x.ContentID);
            return new Info(cloud?.Title ?? "Unknown song", cloud?.Artist ?? "", 0, 0, "", cloud?.Key ?? "C", cloud?.Bpm ?? 0, cloud?.TimeSignature ?? "4/4", 0,
                cloud?.Version ?? 1, cloud != null, Catalog.Image(baseUrl, "cloud", x.ContentID, 120), Catalog.Image(baseUrl, "cloud", x.ContentID, 600));
        }

        public JsonObject SetlistDto(Setlist s, Call c)
        {
            var songs = s.Songs.OrderBy(x => x.Order).Select(x =>
            {
                var info = SongInfo(x, c.Base);
                var keyID = x.KeyID > 0 ? x.KeyID : _catalog.KeyID(info.Key);
                var arrangement = _store.Data.Arrangements.FirstOrDefault(a => a.ID == x.ArrangementID);
                var chartLanguageID = x.ContentType != 28 ? 0 : x.ChartLanguageID > 0 ? x.ChartLanguageID : x.ContentID + Catalog.ChartLanguageOffset;
                var languageID = Math.Max(1, chartLanguageID / Catalog.ChartLanguageOffset);
                return new
                {
                    setlistSongID = x.ID, contentID = x.ContentID, contentType = x.ContentType, song = info.Title, arrangementID = x.ArrangementID,
                    arrangement = arrangement?.Title, arrangementVersion = x.ArrangementVersion, artistID = info.ArtistID, artist = info.Artist,
                    albumID = info.AlbumID.ToString(), album = info.Album, albumUrl = info.Image, originalKeyID = _catalog.KeyID(info.Key), originalKey = info.Key,
                    keyID, key = _catalog.KeyName(keyID), available = info.HasChart, order = x.Order, languageID = 1, version = info.Version,
                    ClID = chartLanguageID, ClLanguageID = languageID, ClLanguageTitle = _catalog.Languages.First(l => l.ID == languageID).Name, bpm = x.Bpm > 0 ? x.Bpm : info.Bpm,
                    placeHolder = !info.HasChart || (x.ContentType == 28 && !s.IsDemo && !c.Sub.HasContent), duration = info.Duration,
                    timeID = x.TimeID > 0 ? x.TimeID : _catalog.TimeID(info.Time), timeSignature = info.Time,
                    imageUrlThumb = info.Thumb, imageUrlFull = info.Image,
                    sections = x.Sections.OrderBy(y => y.Order).Select(y => new { setlistSongID = x.ID, setlistSongSectionID = y.SetlistSongSectionID, songSectionID = y.SongSectionID, sectionID = y.SectionID, order = y.Order }),
                    songStatus = 1
                };
            }).ToList();
            return Program.Node(new
            {
                setlistID = s.ID, title = s.Title, dateSetlist = s.Date, tag = s.Tag, notes = s.Description, comment = s.Comment, version = s.Version,
                pinned = s.Pinned, songCount = songs.Count, duration = songs.Sum(x => x.duration), songs, projected = s.Projected, streamed = s.Streamed,
                reported = false, serviceTypeID = s.ServiceTypeID, times = s.Times.Select(t => new { id = t.ID, startTime = t.StartTime, endTime = t.EndTime }),
                roleID = c.Member?.RoleID ?? 8
            }).AsObject();
        }

        object GetSetlist(Call c)
        {
            var setlist = _store.FindSetlist(c.R.Int("setlistID", "id"), c.Org?.CustomerID ?? -1);
            return setlist == null ? Results.NoContent() : Program.Ok(SetlistDto(setlist, c));
        }

        bool CanEdit(Call c) => c.Member != null && c.Member.RoleID <= 4;

        /// <summary>Title, date, flags, service type and times as create, copy and save send them.</summary>
        void ReadDetails(Setlist s, Req r)
        {
            s.Title = r.Str("title")?.Trim() ?? s.Title;
            s.Date = r.Date("date", "dateSetlist", "setlistDate") ?? s.Date;
            s.Tag = r.Str("tag") ?? s.Tag;
            s.Description = r.Str("description", "notes") ?? s.Description;
            s.Pinned = r.Bool("isPinned", "pinned");
            s.Projected = r.Bool("projected");
            s.Streamed = r.Bool("streamed");
            s.ServiceTypeID = r.Int("serviceTypeID");
            if (r.Has("times"))
                s.Times = r.List("times").Select(t => new ServiceTime { ID = _store.NewID(), StartTime = t.Date("startTime") ?? s.Date, EndTime = t.Date("endTime") ?? s.Date }).ToList();
        }

        JsonObject CreateSetlist(Call c)
        {
            if (!CanEdit(c))
                return Program.Fail(4, "Your role cannot create setlists.");
            if (string.IsNullOrWhiteSpace(c.R.Str("title")))
                return Program.Fail(3, "Please give the setlist a name.", 1);
            var setlist = new Setlist { ID = _store.NewID(), CustomerID = c.Org.CustomerID, CreatedBy = c.User.ID, Date = DateTime.UtcNow.Date, People = { c.Member.UserAccessID } };
            ReadDetails(setlist, c.R);
            _store.Data.Setlists.Add(setlist);
            return Program.Ok(new { id = setlist.ID, setlistID = setlist.ID });
        }

        JsonObject CopySetlist(Call c)
        {
            var source = _store.FindSetlist(c.R.Int("setlistID"), c.Org?.CustomerID ?? -1);
            if (source == null)
                return Program.Fail(3, "Setlist not found.", 3);
            if (!CanEdit(c))
                return Program.Fail(4, "Your role cannot create setlists.");
            var copy = new Setlist
            {
                ID = _store.NewID(), CustomerID = c.Org.CustomerID, CreatedBy = c.User.ID, Title = source.Title + " (copy)", Date = source.Date, Tag = source.Tag,
                Description = source.Description, People = { c.Member.UserAccessID },
                Times = source.Times.Select(t => new ServiceTime { ID = _store.NewID(), StartTime = t.StartTime, EndTime = t.EndTime }).ToList(),
                Songs = source.Songs.Select(x => new SetlistSong
                {
                    ContentID = x.ContentID, ContentType = x.ContentType, KeyID = x.KeyID, TimeID = x.TimeID, Bpm = x.Bpm, ChartLanguageID = x.ChartLanguageID, Order = x.Order,
                    ArrangementID = x.ArrangementID, ArrangementVersion = x.ArrangementVersion,
                    Sections = x.Sections.Select(y => new SetlistSection { SongSectionID = y.SongSectionID, SectionID = y.SectionID, Order = y.Order }).ToList()
                }).ToList()
            };
            ReadDetails(copy, c.R);
            _store.AssignIDs(copy, _catalog);
            _store.Data.Setlists.Add(copy);
            return Program.Ok(SetlistDto(copy, c));
        }

        /// <summary>
        /// Replaces details, songs and sections with what is sent, keeps the note and raises the version.
        /// Sections name their song by its setlistSongID, temporary (negative) ones included.
        /// </summary>
        JsonObject SaveSetlist(Call c)
        {
            var r = c.R;
            var setlist = _store.FindSetlist(r.Int("setlistID", "id"), c.Org?.CustomerID ?? -1);
            if (setlist == null || setlist.IsDemo)
                return Program.Fail(3, "This setlist no longer exists.", 3);
            if (!CanEdit(c))
                return Program.Fail(4, "Your role cannot change setlists.");
            ReadDetails(setlist, r);
            var sections = r.List("sections");
            setlist.Songs = r.List("songs").Select(x => new SetlistSong
            {
                ID = x.Int("id", "setlistSongID"), ContentID = x.Int("contentID"), ContentType = x.Int("contentType", "type") is var t && t > 0 ? t : 28,
                KeyID = x.Int("keyID"), TimeID = x.Int("timeID"), Bpm = x.Decimal("bpm"), ChartLanguageID = x.Int("chartLanguageID", "ClID"), Order = x.Int("order"),
                ArrangementID = x.Int("arrangementID"), ArrangementVersion = x.Int("arrangementVersion")
            }).ToList();
            foreach (var song in setlist.Songs)
            {
                song.Sections = sections.Where(y => y.Int("setlistSongID") == song.ID).Select(y => new SetlistSection
                {
                    SetlistSongSectionID = y.Int("setlistSongSectionID"), SongSectionID = y.Int("songSectionID"), SectionID = y.Int("sectionID"), Order = y.Int("order")
                }).ToList();
            }
            _store.AssignIDs(setlist, _catalog);
            setlist.Comment = r.Str("saveComment", "comment", "note") ?? "";
            setlist.Version++;
            return Program.Ok(SetlistDto(setlist, c));
        }

        JsonObject DeleteSetlist(Call c)
        {
            var setlist = _store.FindSetlist(c.R.Int("setlistID", "id"), c.Org?.CustomerID ?? -1);
            if (setlist == null || setlist.IsDemo)
                return Program.Fail(3, "This setlist no longer exists.", 3);
            if (!CanEdit(c))
                return Program.Fail(4, "Your role cannot delete setlists.");
            _store.Data.Setlists.Remove(setlist);
            return Program.Ok();
        }

        JsonObject SetlistPeople(Call c)
        {
            var setlist = _store.FindSetlist(c.R.Int("setlistID"), c.Org?.CustomerID ?? -1);
            if (setlist == null || setlist.IsDemo)
                return Program.Fail(3, "This setlist no longer exists.", 3);
            var people = _store.Data.Memberships.Where(m => m.CustomerID == setlist.CustomerID).Select(m => (Member: m, User: _store.UserByID(m.UserID)))
                .Where(p => Catalog.Matches(c.R.Str("search"), p.User.Name, p.User.UserName)).OrderBy(p => p.User.Name)
                .Select(p => new
                {
                    userAccessID = p.Member.UserAccessID, roleID = p.Member.RoleID, isAdmin = p.Member.RoleID == 1, name = p.User.Name, firstName = p.User.FirstName,
                    imageURLFull = Catalog.Image(c.Base, "avatar", p.User.ID, 600), added = setlist.People.Contains(p.Member.UserAccessID)
                });
            return Program.Page(c.R, 25, "people", people);
        }

        JsonObject UpdateSetlistPeople(Call c)
        {
            var setlist = _store.FindSetlist(c.R.Int("setlistID"), c.Org?.CustomerID ?? -1);
            if (setlist == null || setlist.IsDemo)
                return Program.Fail(3, "This setlist no longer exists.", 3);
            if (!CanEdit(c))
                return Program.Fail(4, "Your role cannot change the team.");
            var members = _store.Data.Memberships.Where(m => m.CustomerID == setlist.CustomerID).Select(m => m.UserAccessID).ToHashSet();
            var people = c.R.List("people").Select(p => p.Int("")).ToList();
            if (people.Any(p => !members.Contains(p)))
                return Program.Fail(3, "Only members of the organization can be added.");
            setlist.People = people.Distinct().ToList();
            return Program.Ok();
        }

        JsonObject NotifySetlistPeople(Call c)
        {
            var setlist = _store.FindSetlist(c.R.Int("setlistID"), c.Org?.CustomerID ?? -1);
            if (setlist == null || setlist.IsDemo)
                return Program.Fail(3, "This setlist no longer exists.", 3);
            setlist.Notified.Add(DateTime.UtcNow);
            return Program.Ok(new { message = $"{setlist.People.Count} people were notified." });
        }

        // Arrangements (per organization and library item)

        JsonObject ArrangementList(Call c) => Program.Ok(new { arrangements = ArrangementItems(c, c.R.Int("libraryID")) });

        Arrangement FindArrangement(Call c) =>
            _store.Data.Arrangements.FirstOrDefault(a => a.ID == c.R.Int("arrangementID", "id") && a.CustomerID == c.Org?.CustomerID);

        object ArrangementSections(Arrangement a) =>
            a.Sections.OrderBy(s => s.Order).Select(s => new { order = s.Order, songSectionID = s.SongSectionID, arrangementSectionID = s.SetlistSongSectionID, sectionID = s.SectionID });

        JsonObject ArrangementDetails(Call c)
        {
            var a = FindArrangement(c);
            return a == null ? Program.Fail(3, "Arrangement not found.")
                : Program.Ok(new { arrangementID = a.ID, title = a.Title, libraryID = a.LibraryID, version = a.Version, songSections = ArrangementSections(a) });
        }

        /// <summary>Creates, or with an arrangementID updates; named arrangements need Cloud Plus or above.</summary>
        JsonObject SaveArrangement(Call c)
        {
            if (c.Sub.CloudType < 8)
                return Program.Fail(4, "Named arrangements need a Cloud Plus subscription.");
            if (!CanEdit(c))
                return Program.Fail(4, "Your role cannot change arrangements.");
            if (string.IsNullOrWhiteSpace(c.R.Str("title")))
                return Program.Fail(3, "Please give the arrangement a name.", 1);
            var a = c.R.Int("arrangementID") > 0 ? FindArrangement(c) : new Arrangement { ID = _store.NewID(), CustomerID = c.Org.CustomerID, LibraryID = c.R.Int("libraryID") };
            if (a == null)
                return Program.Fail(3, "Arrangement not found.");
            if (a.Version == 0)
                _store.Data.Arrangements.Add(a);
            a.Title = c.R.Str("title").Trim();
            a.Version++;
            a.Sections = c.R.List("songSections").Select(s => new SetlistSection
            {
                SetlistSongSectionID = _store.NewID(), SongSectionID = s.Int("songSectionID"), SectionID = s.Int("sectionID"), Order = s.Int("order")
            }).ToList();
            return Program.Ok(new { arrangementID = a.ID, version = a.Version, songSections = ArrangementSections(a) });
        }

        JsonObject DeleteArrangement(Call c)
        {
            var a = FindArrangement(c);
            if (a == null)
                return Program.Fail(3, "Arrangement not found.");
            _store.Data.Arrangements.Remove(a);
            return Program.Ok();
        }

        // Annotations (per user and chart)

        bool SameContent(Annotation a, Req r) =>
            a.ContentID == r.Int("contentID") && a.ContentType == r.Int("contentType") && a.ChartLanguageID == r.Int("chartLanguageID");

        Annotation FindAnnotation(Call c) =>
            _store.Data.Annotations.FirstOrDefault(a => a.ID == c.R.Int("annotationID", "id") && a.UserID == c.User.ID);

        static object AnnotationDto(Annotation a) => new
        {
            annotationID = a.ID, id = a.ID, version = a.Version, title = a.Title, contentID = a.ContentID, chartLanguageID = a.ChartLanguageID,
            contentType = a.ContentType, annotation = a.Text
        };

        JsonObject AnnotationList(Call c) => Program.Ok(new
        {
            annotations = _store.Data.Annotations.Where(a => a.UserID == c.User.ID && SameContent(a, c.R))
                .Select(a => new { id = a.ID, annotationID = a.ID, version = a.Version, title = a.Title })
        });

        JsonObject AddAnnotation(Call c, string title, string text)
        {
            var a = new Annotation
            {
                ID = _store.NewID(), UserID = c.User.ID, ContentID = c.R.Int("contentID"), ChartLanguageID = c.R.Int("chartLanguageID"),
                ContentType = c.R.Int("contentType"), Title = title, Text = text ?? "", Version = 1
            };
            _store.Data.Annotations.Add(a);
            return Program.Ok(AnnotationDto(a));
        }

        JsonObject CreateAnnotation(Call c) =>
            string.IsNullOrWhiteSpace(c.R.Str("title")) ? Program.Fail(3, "Please give the annotation a name.", 1) : AddAnnotation(c, c.R.Str("title").Trim(), c.R.Str("annotation"));

        JsonObject ChangeAnnotation(Call c, Action<Annotation> change)
        {
            var a = FindAnnotation(c);
            if (a == null)
                return Program.Fail(3, "Annotation not found.");
            change(a);
            a.Version++;
            return Program.Ok(AnnotationDto(a));
        }

        JsonObject UpdateAnnotation(Call c) => ChangeAnnotation(c, a =>
        {
            a.Title = string.IsNullOrWhiteSpace(c.R.Str("title")) ? a.Title : c.R.Str("title").Trim();
            a.Text = c.R.Str("annotation") ?? a.Text;
        });

        JsonObject RenameAnnotation(Call c) =>
            string.IsNullOrWhiteSpace(c.R.Str("title")) ? Program.Fail(3, "Please give the annotation a name.", 1) : ChangeAnnotation(c, a => a.Title = c.R.Str("title").Trim());

        JsonObject DeleteAnnotation(Call c)
        {
            var a = FindAnnotation(c);
            if (a == null)
                return Program.Fail(3, "Annotation not found.");
            _store.Data.Annotations.Remove(a);
            return Program.Ok();
        }

        JsonObject DuplicateAnnotation(Call c)
        {
            var a = FindAnnotation(c);
            if (a == null)
                return Program.Fail(3, "Annotation not found.");
            var text = c.R.Str("annotation");
            return AddAnnotation(c, c.R.Str("title") ?? a.Title + " (copy)", string.IsNullOrEmpty(text) ? a.Text : text);
        }

        // Rehearsal mix

        public static string Signed(string baseUrl, string path) =>
            $"{baseUrl}{path}?sig={Convert.ToHexString(HMACSHA256.HashData(_secret, Encoding.UTF8.GetBytes(path)))[..16]}";

        public static bool IsSigned(string path, string sig) => sig != null && Signed("", path).EndsWith("=" + sig);

        List<Part> AllParts() => _catalog.Parts.SelectMany(p => p.Parts).ToList();

        /// <summary>Stem IDs hold the song, the part and the key: song * 100 + part index * 10 + key number.</summary>
        public (Song Song, Part Part, int KeyIndex) Stem(int stemID)
        {
            var song = _catalog.Song(stemID / 100);
            var parts = AllParts();
            var partIndex = stemID % 100 / 10;
            var keyIndex = stemID % 10 - 1;
            if (song == null || !song.HasChart || partIndex >= parts.Count || keyIndex < 0 || keyIndex >= song.Charts.Count)
                return (null, null, 0);
            return (song, parts[partIndex], keyIndex);
        }

        /// <summary>A setlist song's section order as indexes into the song's sections, or null when it is the song's own order.</summary>
        public List<int> SectionOrder(Song song, int setlistSongID)
        {
            var setlistSong = _store.Data.Setlists.SelectMany(s => s.Songs).FirstOrDefault(x => x.ID == setlistSongID && x.ContentID == song.ID && x.ContentType == 28);
            var order = setlistSong?.Sections.OrderBy(s => s.Order).Select(s => s.SongSectionID - Catalog.SongSectionID(song, 0)).Where(i => i >= 0 && i < song.Sections.Count).ToList();
            return order == null || order.Count == 0 || order.SequenceEqual(Enumerable.Range(0, song.Sections.Count)) ? null : order;
        }

        bool IsDemoSong(int demoSetlistSongID) => demoSetlistSongID > 0 && _store.DemoSetlist().Songs.Any(s => s.ID == demoSetlistSongID);

        /// <summary>The preview window of an unpaid account in whole seconds, as the client reads it: inside the song's second section (or its first), so no neighbouring section falls in it.</summary>
        public static (int Start, int End) PreviewWindow(Song song)
        {
            var length = Catalog.SectionSeconds(song);
            var start = song.Sections.Count > 1 ? length : 0;
            return ((int)Math.Ceiling(start), (int)Math.Floor(start + length));
        }

        JsonObject Player(Call c)
        {
            var song = _catalog.Song(c.R.Int("songID"));
            if (song == null || !song.HasChart)
                return Program.Fail(3, "There is no rehearsal mix for this song.");
            var setlistSongID = c.R.Int("setlistSongID");
            var preview = !c.Sub.HasRehearsalMix && !IsDemoSong(c.R.Int("demoSetlistSongID"));
            var (start, end) = preview ? PreviewWindow(song) : (0, 0);
            var order = SectionOrder(song, setlistSongID) ?? Enumerable.Range(0, song.Sections.Count).ToList();
            var sectionLength = Catalog.SectionSeconds(song);
            var parts = AllParts();
            var setlistSong = _store.Data.Setlists.SelectMany(s => s.Songs).FirstOrDefault(x => x.ID == setlistSongID);
            return Program.Ok(new
            {
                song = song.Title, artist = _catalog.ArtistOf(song).Name, album = _catalog.Album(song.AlbumID).Title, songUrl = "",
                albumURL = Catalog.Image(c.Base, "album", song.AlbumID, 300), albumURL2x = Catalog.Image(c.Base, "album", song.AlbumID, 600),
                duration = Math.Round(order.Count * sectionLength, 1), originalKeyID = _catalog.KeyID(song.Keys[0]), isPreview = preview,
                partCategories = _catalog.Parts.Select(p => new { categoryID = p.CategoryID, title = p.Title, parts = p.Parts.Select(x => new { partID = x.ID, anyKey = x.AnyKey, title = x.Title }) }),
                stems = parts.SelectMany((p, pi) => song.Keys.Select((k, ki) => new
                {
                    stemID = song.ID * 100 + pi * 10 + ki + 1, partID = p.ID, rehearsalMixKeyID = ki + 1, keyID = _catalog.KeyID(k), previewStart = start, previewEnd = end,
                    waveformUrl = $"{c.Base}/media/waveform/{song.ID * 100 + pi * 10 + ki + 1}.png"
                })),
                sections = order.Select((index, n) =>
                {
                    var type = _catalog.Type(song.Sections[index].Type);
                    var at = TimeSpan.FromSeconds(n * sectionLength);
                    return new { typeID = type.ID, sectionID = Catalog.SongSectionID(song, index), timeStamp = $"{(int)at.TotalMinutes}:{at.Seconds}:{at.Milliseconds}", colorLight = type.Light, color = type.Dark };
                }),
                arrangementSections = setlistSong?.Sections.OrderBy(s => s.Order).Select(s => new { setlistSongSectionID = s.SetlistSongSectionID, songSectionID = s.SongSectionID, order = s.Order })
                                      ?? Enumerable.Empty<object>()
            });
        }

        JsonObject Play(Call c)
        {
            var stemID = c.R.Int("stemID");
            var (song, part, keyIndex) = Stem(stemID);
            if (song == null)
                return Program.Fail(3, "Stem not found.");
            var keyID = c.R.Int("keyID");
            if (keyID < 1 || keyID > song.Charts.Count)
                keyID = keyIndex + 1;
            var mixType = part.ID == 1203 || c.R.Str("mixType") != "minus" ? "up" : "minus";
            var preview = !c.Sub.HasRehearsalMix && !IsDemoSong(c.R.Int("demoSetlistSongID"));
            var setlistSongID = c.R.Int("setlistSongID");
            var file = $"{stemID}-{keyID}-{mixType}{(preview ? "-preview" : "")}.wav";
            var path = SectionOrder(song, setlistSongID) != null ? $"/media/mix/Arrangements/{setlistSongID}/{file}" : $"/media/mix/{file}";
            return Program.Ok(new { mixURL = preview ? c.Base + path : Signed(c.Base, path) });
        }

        // Playback sync

        /// <summary>
        /// The stand-in playback device plays the organization's next setlist with songs (else its latest, else the
        /// demo setlist) and is listed at the configured address, with the port it answers on unless that is 80.
        /// </summary>
        JsonObject DiscoverDevices(Call c)
        {
            var port = _syncPort > 0 ? _syncPort : new Uri(c.Base).Port;
            var setlists = _store.Data.Setlists.Where(s => s.CustomerID == c.Org?.CustomerID && s.Songs.Count > 0).ToList();
            var setlist = setlists.Where(s => s.Date >= DateTime.UtcNow.Date).OrderBy(s => s.Date).FirstOrDefault()
                          ?? setlists.OrderByDescending(s => s.Date).FirstOrDefault() ?? _store.DemoSetlist();
            _store.Data.DeviceSetlistID = setlist.ID;
            return Program.Ok(new
            {
                syncApps = new[]
                {
                    new
                    {
                        userName = c.User.Name, ip = port == 80 ? _deviceIP : $"{_deviceIP}:{port}", setlistID = setlist.ID, setlistDemoID = setlist.IsDemo ? setlist.ID : 0, setlistName = setlist.Title,
                        setlistDate = setlist.Date, setlistVersion = setlist.Version, playbackHostDevice = "Playback stand-in"
                    }
                }
            });
        }
    }
}

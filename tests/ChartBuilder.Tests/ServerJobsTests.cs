using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Services;
using Xunit;
using static ChartBuilder.Tests.Steps;
using Backend = ChartBuilder.Server;

namespace ChartBuilder.Tests
{
    /// <summary>Each area of the backend, reached through the app's own services and API clients.</summary>
    [Collection("App")]
    public class ServerJobsTests
    {
        public ServerJobsTests() => AppFixture.Reset();

        /// <summary>Registers a new user through the app and leaves it signed in; paid is set on the server by this test code only.</summary>
        internal static async Task<string> SignInNewUserAsync(bool paid = false)
        {
            var userName = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var auth = Get<IAuthenticationService>();
            await AppFixture.Run(async () => (object)await auth.RegisterAccountAsync("Ada", "Lovelace", userName + "@example.org", userName, "secret1", null, true));
            if (paid)
            {
                lock (Backend.Store.Current.Lock)
                    Backend.Store.Current.FindUser(userName).Subscription = new Backend.Subscription
                    {
                        IndividualSubscriptionID = 1, IndividualDateInactive = DateTime.UtcNow.AddDays(30),
                        RehearsalMixLicenseID = 1, RehearsalMixDateExpiration = DateTime.UtcNow.AddDays(30),
                        HasCloud = true, CloudType = 8, CloudDateExpiration = DateTime.UtcNow.AddDays(30),
                    };
                await AppFixture.Run(() => auth.AuthenticateAsync(userName, "secret1"));
            }
            return userName;
        }

        [Fact]
        public async Task LogInChecksThePasswordAndKeepsTheAccount()
        {
            var userName = await SignInNewUserAsync();
            var auth = Get<IAuthenticationService>();

            var wrong = await AppFixture.Run(() => auth.AuthenticateAsync(userName, "not-the-password"));
            var right = await AppFixture.Run(() => auth.AuthenticateAsync(userName, "secret1"));

            Assert.Equal(AuthenticationResultType.NotAuthenticated, wrong.Type);
            Assert.Equal(AuthenticationResultType.Authenticated, right.Type);
            Assert.Equal(userName, Get<IAccountProvider>().CurrentAccount.UserName);
            Assert.False(string.IsNullOrEmpty(Get<IAccountProvider>().CurrentAccount.Token));
        }

        [Fact]
        public async Task SongsAreFoundBySearch()
        {
            await SignInNewUserAsync();

            var result = await AppFixture.Run(() => Get<IDralalioService>().SearchAsync("grace"));

            Assert.True(result.IsSuccess, result.Message);
            Assert.Contains(result.Payload.Songs, s => s.Name == "Amazing Grace");
        }

        [Fact]
        public async Task AChartComesWholeOnlyWithAContentSubscription()
        {
            await SignInNewUserAsync();
            var song = (await AppFixture.Run(() => Get<IDralalioService>().SearchAsync("grace"))).Payload.Songs.First(s => s.Name == "Amazing Grace");
            var unpaid = await AppFixture.Run(() => Get<IChartService>().GetSongSectionsAsync(song.ID));
            Assert.True(unpaid.IsSuccess, unpaid.Message);
            Assert.DoesNotContain(unpaid.Payload.Sections.SelectMany(s => s.Lines).SelectMany(l => l.Blocks), b => b.Chord != null);

            await SignInNewUserAsync(paid: true);
            var chartID = song.Languages.First().ChartLanguageID;
            var chart = await AppFixture.Run(() => Get<IChartService>().GetChartAsync(chartID, songID: song.ID));

            Assert.True(chart.IsSuccess, chart.Message);
            Assert.Equal("Amazing Grace", chart.Payload.Title);
            Assert.Contains(chart.Payload.Sections.SelectMany(s => s.Lines).SelectMany(l => l.Blocks), b => b.Chord != null);
        }

        [Fact]
        public async Task ASetlistIsCreatedFilledAndSavedWithANote()
        {
            await SignInNewUserAsync();
            var setlists = Get<ISetlistService>();
            var date = DateTime.Today.AddDays(3);

            var created = await AppFixture.Run(() => setlists.CreateSetlistAsync("Evening service", date, false, false, false, 0, new List<ServiceTime>()));
            Assert.True(created.IsSuccess, created.Message);
            var id = created.Payload.ID;
            var song = new SetlistSong { Title = "Amazing Grace", ContentID = 1, ContentType = ChartContentType.DralalioChart, KeyID = 11, OriginalKeyID = 11 };
            var added = await AppFixture.Run(() => setlists.AddSetlistSongAsync(id, song));
            Assert.True(added.IsSuccess, added.Message);
            var saved = await AppFixture.Run(() => setlists.UploadModifiedSetlistAsync(id, "Added the opening hymn", true));
            Assert.True(saved.IsSuccess, saved.Message);

            var fromServer = await AppFixture.Run(() => setlists.GetSetlistAsync(id));
            Assert.Equal("Added the opening hymn", fromServer.Payload.ChangeNote);
            Assert.Single(fromServer.Payload.Songs);
            Assert.True(fromServer.Payload.Version > created.Payload.Version);
            var listed = await AppFixture.Run(() => setlists.FetchSetlistsAsync(date.AddDays(-1), date.AddDays(1)));
            Assert.Contains(listed.Payload, s => s.ID == id);
        }

        [Fact]
        public async Task ANamedArrangementIsSavedAndListed()
        {
            await SignInNewUserAsync(paid: true);
            var arrangements = Get<IArrangementsService>();
            var sections = new List<SetlistSongSection> { new SetlistSongSection { SongSectionID = 101, Order = 0 }, new SetlistSongSection { SongSectionID = 103, Order = 1 } };

            var created = await AppFixture.Run(() => arrangements.CreateAsync(1, "Short version", sections));
            Assert.True(created.IsSuccess, created.Message);

            var list = await AppFixture.Run(() => arrangements.GetListAsync(1, 0, null, 0, true));
            Assert.Contains(list.Payload, a => a.Title == "Short version");
        }

        [Fact]
        public async Task AnAnnotationSetIsSavedAndListed()
        {
            await SignInNewUserAsync();
            var annotations = Get<IAnnotationService>();

            var created = await AppFixture.Run(() => annotations.CreateAnnotationAsync(1, 1001, ChartContentType.DralalioChart, "Bass notes"));
            Assert.True(created.IsSuccess, created.Message);

            var list = await AppFixture.Run(() => annotations.GetCloudAnnotationListAsync(1, 1001, ChartContentType.DralalioChart));
            Assert.Contains(list.Payload, a => a.Title == "Bass notes");
        }

        [Fact]
        public async Task ARehearsalMixIsAPreviewWithoutItsSubscription()
        {
            await SignInNewUserAsync();

            var details = await AppFixture.Run(() => Get<IRehearsalMixService>().GetSongDetailsAsync(1));

            Assert.True(details.IsSuccess, details.Message);
            Assert.True(details.Payload.IsPreview);
            // the window in seconds, as RehearsalMixViewModel reads it, and the file cut to it
            var stem = details.Payload.Stems.First();
            Assert.InRange(stem.PreviewEnd, stem.PreviewStart + 1, details.Payload.SecondDuration);
            var (path, sampleRate) = await AppFixture.Run(() => Get<IRehearsalMixService>().GetStemFilePathAsync(stem.StemID, stem.KeyID, stem.RehearsalMixKeyID,
                "up", 1, 0, 0, false, default, true, null));
            Assert.Equal((stem.PreviewEnd - stem.PreviewStart) * sampleRate * 2, new System.IO.FileInfo(path).Length);
        }
    }
}

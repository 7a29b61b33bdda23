using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.Host;
using ChartBuilder.XForms;
using ChartBuilder.XForms.Messages;
using ChartBuilder.XForms.Pages;
using ChartBuilder.XForms.ViewModels;
using ChartBuilder.XForms.Views;
using Xamarin.Forms;
using Page = Xamarin.Forms.Page;
using Xunit;
using static ChartBuilder.Tests.Steps;
using Backend = ChartBuilder.Server;

namespace ChartBuilder.Tests
{
    /// <summary>Catalog browsing and the library (jobs 11-21), driven through the view models the pages bind.</summary>
    [Collection("App")]
    public class BrowseJobsTests
    {
        // the short notifications this test has seen appear
        static int _notifications;
        static BrowseJobsTests() => AppFixture.OnMainThread(() => { AppFixture.App.PageAppearing += (s, p) => _notifications += p is NotificationPage ? 1 : 0; return 0; });

        public BrowseJobsTests()
        {
            AppFixture.Reset();
            _notifications = 0;
        }

        static async Task<Page> GoAsync(string route, Dictionary<string, string> args = null, bool modal = false)
        {
            await Navigated();
            await AppFixture.Run(async () => { await FormsApp.Navigation.NavigateToAsync(route, args, modal); return 0; });
            return AppFixture.Present();
        }

        /// <summary>The page the app shows once it has navigated there.</summary>
        static async Task<T> PageAsync<T>() where T : Page
        {
            for (var i = 0; i < 200 && !(AppFixture.Present() is T); i++)
                await Task.Delay(50);
            await Navigated();
            return Assert.IsType<T>(AppFixture.Present());
        }

        /// <summary>Waits for the page to close and for the short notification shown after it to go.</summary>
        static async Task ClosedAsync<T>() where T : Page
        {
            await Until(() => !(AppFixture.Present() is T) && _notifications > 0 && !(AppFixture.Present() is Rg.Plugins.Popup.Pages.PopupPage));
        }

        /// <summary>Leaves a chart preview once its rehearsal mix has answered, as the page turns the app's error dialogs off only while it shows.</summary>
        static async Task LeavePreviewAsync()
        {
            AppFixture.OnMainThread(() => { HostPlatform.Loop.Settle(); return 0; });
            await Until(() => !HttpMessagePipelineFactory.Pending);
            await AppFixture.Run(async () => { await FormsApp.Navigation.GoBackAsync(); return 0; });
            AppFixture.Present();
            Assert.Null(Dialogs.Current);
        }

        static List<Backend.Request> Requests(string userName)
        {
            lock (Backend.Store.Current.Lock)
            {
                var id = Backend.Store.Current.FindUser(userName).ID;
                return Backend.Store.Current.Data.Requests.Where(r => r.UserID == id).ToList();
            }
        }

        static string _userName;

        /// <summary>A new user's Browse tab, back on its All tab with discovery loaded.</summary>
        static async Task<BrowseViewModel> BrowseAsync(bool paid = false)
        {
            _userName = await ServerJobsTests.SignInNewUserAsync(paid);
            await GoAsync("///main/browse");
            var vm = (BrowseViewModel)Get<IBrowseViewModel>();
            // as the login page does once signed in; the what's-new popup that follows is closed, then the tab tapped again
            AppFixture.OnMainThread(() => { Core.App.Messenger.Send(new LoggedInMessage()); return 0; });
            for (var i = 0; i < 40 && !(AppFixture.Present() is AdsPage); i++)
                await Task.Delay(50);
            if (AppFixture.Present() is AdsPage ads)
                Execute(((AdsViewModel)ads.BindingContext).CloseCommand);
            await Until(() => !(AppFixture.Present() is AdsPage));
            AppFixture.OnMainThread(() => { Core.App.Messenger.Send(new ResetBrowsePageMessage()); return 0; });
            await AppFixture.Run(async () => { await vm.InitializeAsync(null); return 0; });
            await Until(() => vm.TopSongs?.Count > 0 && !vm.IsBusy);
            return vm;
        }

        [Fact]
        public async Task DiscoveryShowsTopSongsNewReleasesArtistsAndAlbums()
        {
            var vm = await BrowseAsync();

            Assert.Equal("Amazing Grace", vm.TopSongs[0].Name);
            Assert.DoesNotContain(vm.NewReleases, s => s.Name == "Nearer, My God, to Thee"); // the newest song has no chart yet
            Assert.Contains(vm.TopArtists, a => a.Name == "Cedar Hill Choir");
            Assert.Contains(vm.TopAlbums, a => a.Name == "Evening Hymns");

            Execute(vm.AllArtistsCommand);
            await Until(() => ((ArtistBrowseViewModel)vm.ArtistBrowseViewModel).Artists?.Count == 3);
            Assert.Equal(2, vm.SelectedTabIndex);

            var shown = vm.TopSongs;
            AppFixture.OnMainThread(() => { Core.App.Messenger.Send(new LocaleChangedMessage()); return 0; });
            await Until(() => vm.TopSongs != shown && vm.TopSongs.Count == shown.Count);
        }

        [Fact]
        public async Task SearchFindsSongsArtistsAndAlbumsOrShowsNoneFoundAndARetapClearsIt()
        {
            var vm = await BrowseAsync();
            var page = (BrowsePage)AppFixture.Present();
            var all = AppFixture.OnMainThread(() => page.FindByName<ScrollView>("_allView"));
            var bar = AppFixture.OnMainThread(() => page.Descendants().OfType<SearchBar>().First());

            Execute(vm.SearchCommand, "xyzzy");
            await Until(() => vm.ShowSearchEmptyState);
            // the All tab shows the empty state, and no result heading above the discovery lists
            await Until(() => all.Descendants().OfType<EmptyStateView>().Single().IsVisible
                && !all.Descendants().OfType<Label>().Any(l => l.Text == AppResources.SongsText && ((VisualElement)l.Parent).IsVisible));

            Execute(vm.SearchCommand, "cedar");
            await Until(() => vm.ArtistResults?.Count > 0 && !vm.IsBusy);
            Assert.Equal("Cedar Hill Choir", Assert.Single(vm.ArtistResults).Name);
            Assert.Contains(vm.AlbumsResults, a => a.Name == "Hymns at Cedar Hill");

            Execute(vm.AllSongsCommand);
            var songs = (SongBrowseViewModel)vm.SongBrowseViewModel;
            await Until(() => songs.Songs?.Count > 0 && !songs.IsBusy);
            Assert.All(songs.Songs, s => Assert.Equal("Cedar Hill Choir", s.ArtistName));

            AppFixture.OnMainThread(() => { Core.App.Messenger.Send(new ResetBrowsePageMessage()); return 0; });
            await Until(() => vm.SelectedTabIndex == 0 && string.IsNullOrEmpty(vm.SearchText));

            // a search typed on a sub-tab is gone too once the tab is tapped again
            Execute(vm.AllArtistsCommand);
            var artists = (ArtistBrowseViewModel)vm.ArtistBrowseViewModel;
            await Until(() => artists.Artists?.Count == 3 && !artists.IsBusy);
            AppFixture.OnMainThread(() => bar.Text = "folk");
            await Until(() => artists.Artists?.Count == 1 && !artists.IsBusy);
            AppFixture.OnMainThread(() => { Core.App.Messenger.Send(new ResetBrowsePageMessage()); return 0; });
            await Until(() => vm.SelectedTabIndex == 0 && !vm.IsBusy && string.IsNullOrEmpty(bar.Text));
            Assert.True(string.IsNullOrEmpty(vm.SearchText) && vm.SongsResults?.Any() != true);
        }
    
        [Fact]
        public async Task TopSongsListTheWholeCatalogAndNewReleasesOnlySongsWithCharts()
        {
            var vm = await BrowseAsync();

            Execute(vm.AllSongsCommand);
            var top = (SongBrowseViewModel)vm.SongBrowseViewModel;
            await Until(() => top.Songs?.Count > 0 && !top.IsBusy);
            Assert.Equal("Amazing Grace", top.Songs[0].Name);
            Assert.Contains(top.Songs, s => s.Name == "Nearer, My God, to Thee");

            Execute(vm.AllNewReleasesCommand);
            var releases = (SongBrowseViewModel)vm.NewReleasesViewModel;
            await Until(() => releases.Songs?.Count > 0 && !releases.IsBusy);
            Assert.DoesNotContain(releases.Songs, s => s.Name == "Nearer, My God, to Thee");
        }

        [Fact]
        public async Task AnArtistPageShowsItsSongsAndAlbums()
        {
            var vm = await BrowseAsync();
            Execute(vm.AllArtistsCommand);
            var artists = (ArtistBrowseViewModel)vm.ArtistBrowseViewModel;
            await Until(() => artists.Artists?.Count > 0 && !artists.IsBusy);

            Execute(artists.ViewArtistCommand, artists.Artists.First(a => a.Name == "The Lantern Folk"));
            var artist = (ArtistViewModel)(await PageAsync<ArtistPage>()).ViewModel;

            await Until(() => artist.Songs.Count == 3 && artist.Albums.Count == 1);
            Assert.Equal("Rivers and Roads", artist.Albums[0].Name);
        }

        [Fact]
        public async Task AnAlbumPageShowsItsTracks()
        {
            var vm = await BrowseAsync();
            Execute(vm.AllAlbumsCommand);
            var albums = (AlbumBrowseViewModel)vm.AlbumBrowseViewModel;
            await Until(() => albums.Albums?.Count > 0 && !albums.IsBusy);

            Execute(albums.ViewAlbumCommand, albums.Albums.First(a => a.Name == "Evening Hymns"));
            var album = (AlbumViewModel)(await PageAsync<AlbumPage>()).ViewModel;

            await Until(() => album.Songs?.Count == 4);
            Assert.Equal("Cedar Hill Choir", album.Album.Artist);
            Assert.Contains(album.Songs, s => s.Title == "Rock of Ages");

            // unpaid, its tracks preview as the placeholder a song row shows
            Execute(album.PreviewSongChartCommand, album.Songs.First(s => s.Title == "Rock of Ages"));
            var preview = (ChartPreviewViewModel)(await PageAsync<ChartPreviewPage>()).ViewModel;
            await Until(() => preview.Chart != null && !preview.IsBusy);
            Assert.True(preview.Chart.IsPlaceholder && preview.Chart.Unlockable);
            await LeavePreviewAsync();
        }

        [Fact]
        public async Task AThemeOrGenreListsItsSongs()
        {
            var vm = await BrowseAsync();
            Execute(vm.AllGenresCommand);
            var genres = (ThemeGenreBrowseViewModel)vm.GenresViewModel;
            await Until(() => genres.Subcategories?.Count > 0 && !genres.IsBusy);
            Assert.Contains(genres.Subcategories, g => g.Name == "Folk");

            Execute(vm.AllThemesCommand);
            var themes = (ThemeGenreBrowseViewModel)vm.ThemesViewModel;
            await Until(() => themes.Subcategories?.Count > 0 && !themes.IsBusy);
            Execute(themes.SubcategoryTappedCommand, themes.Subcategories.First(t => t.Name == "Evening"));
            var songs = (SongBrowseViewModel)(await PageAsync<SongBrowsePage>()).ViewModel;

            await Until(() => songs.Songs?.Count == 2 && !songs.IsBusy);
            Assert.Equal(new[] { "Abide with Me", "Be Still, My Soul" }, songs.Songs.Select(s => s.Name).OrderBy(n => n));
        }

        [Fact]
        public async Task APreviewShowsTheWholeChartOnlyWithASubscription()
        {
            var vm = await BrowseAsync();
            Execute(vm.PreviewSongChartCommand, vm.TopSongs.First(s => s.Name == "Amazing Grace"));
            var preview = (ChartPreviewViewModel)(await PageAsync<ChartPreviewPage>()).ViewModel;
            await Until(() => preview.Chart != null && !preview.IsBusy);
            Assert.True(preview.Chart.IsPlaceholder);
            Assert.True(preview.Chart.Unlockable);
            await LeavePreviewAsync();

            vm = await BrowseAsync(paid: true);
            Execute(vm.PreviewSongChartCommand, vm.TopSongs.First(s => s.Name == "Amazing Grace"));
            preview = (ChartPreviewViewModel)(await PageAsync<ChartPreviewPage>()).ViewModel;
            await Until(() => preview.Chart?.Title == "Amazing Grace" && preview.ChartPages?.Count > 0 && !preview.IsBusy);
            Assert.False(preview.Chart.IsPlaceholder);
            Assert.Contains(preview.Chart.Sections.SelectMany(s => s.Lines).SelectMany(l => l.Blocks), b => b.Chord != null);
            await LeavePreviewAsync();
        }

        [Fact]
        public async Task AChartIsRequestedFromThePlaceholderOfASongWithoutOne()
        {
            var vm = await BrowseAsync();
            Execute(vm.SearchCommand, "nearer");
            await Until(() => vm.SongsResults?.Count == 1 && !vm.IsBusy);
            Execute(vm.PreviewSongChartCommand, vm.SongsResults[0]);
            var preview = (ChartPreviewViewModel)(await PageAsync<ChartPreviewPage>()).ViewModel;
            await Until(() => preview.Chart != null && !preview.IsBusy);
            Assert.False(preview.Chart.Unlockable);

            Execute(preview.RequestChartCommand, preview.Chart.SongID);

            await Until(() => Requests(_userName).Count == 1);
            Assert.Equal(("chart", 13), (Requests(_userName)[0].Kind, Requests(_userName)[0].SongID));
            await LeavePreviewAsync();
        }

        [Fact]
        public async Task AChartIsRequestedForASongNotInTheCatalog()
        {
            _userName = await ServerJobsTests.SignInNewUserAsync();
            var page = await GoAsync("requestAChart", modal: true);
            var vm = (RequestAChartViewModel)((RequestAChartPage)page).ViewModel;

            Execute(vm.SendCommand);
            await Until(() => vm.SongTitleValidationText == AppResources.FieldRequiredText && vm.ArtistValidationText == AppResources.FieldRequiredText);
            AppFixture.OnMainThread(() => { vm.SongTitle = "Morning Has Broken"; vm.Artist = "Cat Folk"; return 0; });
            Execute(vm.SendCommand);

            await Until(() => Requests(_userName).Count == 1);
            Assert.Equal(("newChart", "Morning Has Broken | Cat Folk | "), (Requests(_userName)[0].Kind, Requests(_userName)[0].Text));
            await ClosedAsync<RequestAChartPage>();
        }

        [Fact]
        public async Task ASongIsAddedToTheSetlistPickedForIt()
        {
            var vm = await BrowseAsync();
            var setlists = Get<ISetlistService>();
            var id = (await AppFixture.Run(() => setlists.CreateSetlistAsync("Picked", DateTime.Today, false, false, false, 0, new List<ServiceTime>()))).Payload.ID;

            Execute(vm.AddSongCommand, vm.TopSongs.First(s => s.Name == "Amazing Grace"));
            var picker = (SetlistsViewModel)(await PageAsync<SetlistPickerPage>()).ViewModel;
            await Until(() => picker.SetlistList?.Any(s => s.ID == id) == true);
            Execute(picker.SetlistTappedCommand, picker.SetlistList.First(s => s.ID == id));

            for (var i = 0; i < 100 && (await AppFixture.Run(() => setlists.GetSetlistAsync(id))).Payload.Songs.Count == 0; i++)
                await Task.Delay(50);
            Assert.Equal("Amazing Grace", Assert.Single((await AppFixture.Run(() => setlists.GetSetlistAsync(id))).Payload.Songs).Title);
            await ClosedAsync<SetlistPickerPage>();
        }

        [Fact]
        public async Task APlaceholderSongTakesTheValuesTypedForItsMissingTempo()
        {
            var vm = await BrowseAsync();
            var setlists = Get<ISetlistService>();
            var id = (await AppFixture.Run(() => setlists.CreateSetlistAsync("Placeholder", DateTime.Today, false, false, false, 0, new List<ServiceTime>()))).Payload.ID;
            Execute(vm.SearchCommand, "shepherd");
            await Until(() => vm.SongsResults?.Count == 1 && !vm.IsBusy);

            Execute(vm.AddSongCommand, vm.SongsResults[0]);
            await Until(() => Dialogs.Current?.Title == AppResources.ChartUnavailableText);
            Dialogs.Choose(1);
            var picker = (SetlistsViewModel)(await PageAsync<SetlistPickerPage>()).ViewModel;
            await Until(() => picker.SetlistList?.Any(s => s.ID == id) == true);
            Execute(picker.SetlistTappedCommand, picker.SetlistList.First(s => s.ID == id));
            var settings = (PlaceholderSettingsViewModel)(await PageAsync<PlaceholderSettingsPopupPage>()).BindingContext;
            Assert.True(settings.ShowBpmSelection);
            AppFixture.OnMainThread(() => settings.Bpm = settings.Bpms.First(b => b.Value == 80));
            Execute(settings.DoneCommand);

            for (var i = 0; i < 100 && (await AppFixture.Run(() => setlists.GetSetlistAsync(id))).Payload.Songs.Count == 0; i++)
                await Task.Delay(50);
            var song = Assert.Single((await AppFixture.Run(() => setlists.GetSetlistAsync(id))).Payload.Songs);
            Assert.Equal(("The Lord's My Shepherd", 80m), (song.Title, song.Bpm));
            await ClosedAsync<PlaceholderSettingsPopupPage>();
        }

        [Fact]
        public async Task ASongWithoutAChartIsRequestedAndAddedOnlyIfTheUserAgrees()
        {
            var vm = await BrowseAsync();
            Execute(vm.SearchCommand, "nearer");
            await Until(() => vm.SongsResults?.Count == 1 && !vm.IsBusy);

            Execute(vm.AddSongCommand, vm.SongsResults[0]);
            await Until(() => Dialogs.Current?.Title == AppResources.ChartUnavailableText);
            Assert.Equal(13, Assert.Single(Requests(_userName)).SongID);
            Dialogs.Choose(2);

            AppFixture.OnMainThread(() => { HostPlatform.Loop.Settle(); return 0; });
            Assert.IsNotType<SetlistPickerPage>(AppFixture.Present());
        }

        [Fact]
        public async Task TheLibraryListsTheSongsOfSavedSetlistsAndCloudUploadsButNoneBought()
        {
            await BrowseAsync();
            lock (Backend.Store.Current.Lock)
                Backend.Store.Current.FindUser(_userName).CloudCharts.Add(new Backend.CloudChart
                {
                    ID = Backend.Store.Current.NewID(), Title = "Upload", Artist = "Ada", Key = "G", Bpm = 90, TimeSignature = "4/4", DateCreation = DateTime.UtcNow,
                    Sections = { new[] { "Verse", "[G]Hello" }, new[] { "Chorus", "[C]World" } }
                });
            var setlists = Get<ISetlistService>();
            var id = (await AppFixture.Run(() => setlists.CreateSetlistAsync("Library run", DateTime.Today, false, false, false, 0, new List<ServiceTime>()))).Payload.ID;
            foreach (var title in new[] { "Shenandoah", "Doxology" })
            {
                var song = (await AppFixture.Run(() => Get<IDralalioService>().SearchAsync(title))).Payload.Songs.First(s => s.Name == title);
                await AppFixture.Run(() => setlists.AddSetlistSongAsync(id, song.AsSetlistSong(song.Languages[0].ChartLanguageID, song.OriginalKeyID, song.Languages[0].ID)));
            }
            Assert.True((await AppFixture.Run(() => setlists.UploadModifiedSetlistAsync(id, "songs", true))).IsSuccess);

            AppFixture.OnMainThread(() => { var tabs = Shell.Current.CurrentItem; tabs.CurrentItem = tabs.Items[1]; return 0; });
            var library = (LibraryViewModel)(await PageAsync<LibraryPage>()).ViewModel;

            await Until(() => library.AllCharts?.Count == 3 && library.PurchasedCharts?.Count == 0 && library.CloudCharts?.Count == 1);
            Assert.Equal(new[] { "Doxology", "Shenandoah", "Upload" }, library.AllCharts.Select(s => s.Name).OrderBy(t => t));

            Execute(library.PreviewChartCommand, library.CloudCharts[0]);
            var preview = (ChartPreviewViewModel)(await PageAsync<ChartPreviewPage>()).ViewModel;
            await Until(() => preview.Chart?.Sections.Count == 2 && !preview.IsBusy);
            Assert.Equal("Upload", preview.Chart.Title);
            await LeavePreviewAsync();

            Execute(library.SearchCommand, "dox");
            await Until(() => library.AllCharts?.Count == 1 && !library.IsBusy);
            Assert.Equal("Doxology", library.AllCharts[0].Name);
        }
    }
}

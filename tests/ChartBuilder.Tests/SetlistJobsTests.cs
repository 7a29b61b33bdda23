using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Services;
using ChartBuilder.Host;
using ChartBuilder.XForms;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Pages;
using ChartBuilder.Core.Resources;
using ChartBuilder.XForms.ViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using static ChartBuilder.Tests.Steps;
using Page = Xamarin.Forms.Page;
using Backend = ChartBuilder.Server;

namespace ChartBuilder.Tests
{
    /// <summary>Setlists (jobs 22-36), done on the pages a user reaches, through the view models they bind.</summary>
    [Collection("App")]
    public class SetlistJobsTests
    {
        public SetlistJobsTests() => AppFixture.Reset();

        static async Task GoAsync(string route, Dictionary<string, string> args = null, bool modal = false)
        {
            await Navigated();
            await AppFixture.Run(async () => { await FormsApp.Navigation.NavigateToAsync(route, args, modal); return 0; });
        }

        static async Task<T> PageAsync<T>() where T : MvvmContentPage
        {
            for (var i = 0; i < 400 && !(AppFixture.Present() is T); i++)
                await Task.Delay(50);
            Assert.True(AppFixture.Present() is T, AppFixture.Present()?.GetType().Name + " " + Dialogs.Current?.Title + " " + Dialogs.Current?.Message);
            return (T)AppFixture.Present();
        }

        static async Task ChooseAsync(string choice)
        {
            await Until(() => Dialogs.Current?.Choices.Contains(choice) == true);
            Dialogs.Choose(Array.IndexOf(Dialogs.Current.Choices, choice) + 1);
        }

        static Backend.Setlist OnServer(int id)
        {
            lock (Backend.Store.Current.Lock)
                return Backend.Store.Current.Data.Setlists.FirstOrDefault(s => s.ID == id);
        }

        static Task<Setlist> LocalAsync(int id) => AppFixture.Run(async () => (await Get<ISetlistService>().GetSetlistAsync(id)).Payload);

        /// <summary>A new user with a setlist saved in the cloud holding the songs named.</summary>
        static async Task<int> SetlistAsync(string title, DateTime date, params string[] songs)
        {
            await ServerJobsTests.SignInNewUserAsync();
            await AppFixture.Run(async () => { await PopupNavigation.Instance.PopAllAsync(); await FormsApp.Navigation.PopAllModalsAsync(); return 0; });
            var setlists = Get<ISetlistService>();
            var id = (await AppFixture.Run(() => setlists.CreateSetlistAsync(title, date, false, false, false, 0, new List<ServiceTime>()))).Payload.ID;
            foreach (var name in songs)
            {
                var song = (await AppFixture.Run(() => Get<IDralalioService>().SearchAsync(name))).Payload.Songs.First(s => s.Name == name);
                await AppFixture.Run(() => setlists.AddSetlistSongAsync(id, song.AsSetlistSong(song.Languages[0].ChartLanguageID, song.OriginalKeyID, song.Languages[0].ID)));
            }
            await AppFixture.Run(() => setlists.UploadModifiedSetlistAsync(id, "First version", true));
            return id;
        }

        static async Task<SetlistsViewModel> SetlistsTabAsync()
        {
            await GoAsync("///main/setlists");
            var vm = (SetlistsViewModel)(await PageAsync<SetlistsPage>()).ViewModel;
            // a new page's view model filters nothing before its first load has begun
            await Until(() => vm.SetlistList != null);
            await AppFixture.Run(async () => { vm.SearchCommand.Execute(""); vm.SelectedTabIndex = 0; vm.RefreshSetlistListCommand.Execute(null); await Task.Delay(1); return 0; });
            return vm;
        }

        /// <summary>Taps the setlist in the Setlists tab and waits for its overview.</summary>
        static async Task<SetlistOverviewViewModel> OverviewAsync(int id)
        {
            var list = await SetlistsTabAsync();
            await Until(() => list.SetlistList?.Any(s => s.ID == id) == true);
            await Navigated();
            Execute(list.SetlistTappedCommand, AppFixture.OnMainThread(() => list.SetlistList.First(s => s.ID == id)));
            var vm = (SetlistOverviewViewModel)(await PageAsync<SetlistOverviewPage>()).ViewModel;
            await Until(() => vm.Setlist?.ID == id && vm.SetlistSongs != null && !vm.IsBusy);
            return vm;
        }

        /// <summary>The details page, once its service types are in (a user can't save before).</summary>
        static async Task<SetlistDetailsViewModel> DetailsAsync(string name)
        {
            var vm = (SetlistDetailsViewModel)(await PageAsync<SetlistDetailsPage>()).ViewModel;
            await Until(() => vm.SelectedServiceType != null && !vm.IsFetchingServiceTimeAndType && !vm.IsBusy && (vm.SetlistName ?? "") == name);
            await Navigated();
            return vm;
        }

        static async Task MenuAsync(SetlistOverviewViewModel vm, SetlistEditAction action)
        {
            await Navigated();
            Execute(vm.SetlistMenuOptionSelectedCommand, AppFixture.OnMainThread(() => vm.SetlistMenuOptions.Append(vm.EditSetlistMenuOption).OfType<SetlistEditDropdownOption>().First(o => o.Action == action)));
        }

        /// <summary>The note page opened from the overview's menu, once it has loaded the setlist, a moment after it appears.</summary>
        static async Task<SetlistNoteViewModel> NotePageAsync(SetlistOverviewViewModel overview, SetlistEditAction action)
        {
            // one view model serves every note page, so the setlist it holds may be an earlier page's
            var vm = (SetlistNoteViewModel)Get<ISetlistNoteViewModel>();
            var loading = false;
            System.ComponentModel.PropertyChangedEventHandler busy = (s, e) => loading |= e.PropertyName == nameof(vm.IsBusy) && vm.IsBusy;
            vm.PropertyChanged += busy;
            await MenuAsync(overview, action);
            await PageAsync<SetlistNotePage>();
            await Until(() => loading && !vm.IsBusy && vm.ButtonCommand.CanExecute(null));
            vm.PropertyChanged -= busy;
            return vm;
        }

        static async Task ClosedAsync<T>() where T : Page =>
            await Until(() => !(AppFixture.Present() is T) && !(AppFixture.Present() is Rg.Plugins.Popup.Pages.PopupPage));

        [Fact]
        public async Task SetlistsAreListedByUpcomingOrPastAndFoundBySearch()
        {
            var past = await SetlistAsync("Harvest evening", DateTime.Today.AddDays(-10));
            var upcoming = (await AppFixture.Run(() => Get<ISetlistService>().CreateSetlistAsync("Advent morning", DateTime.Today.AddDays(5), false, false, false, 0, new List<ServiceTime>()))).Payload.ID;
            var vm = await SetlistsTabAsync();

            await Until(() => vm.SetlistList?.Select(s => s.ID).SequenceEqual(new[] { upcoming }) == true);
            AppFixture.OnMainThread(() => vm.SelectedTabIndex = 1);
            await Until(() => vm.SetlistList?.Select(s => s.ID).SequenceEqual(new[] { past }) == true);
            Execute(vm.SearchCommand, "advent");
            Assert.Empty(AppFixture.OnMainThread(() => vm.SetlistList));
            AppFixture.OnMainThread(() => vm.SelectedTabIndex = 0);
            Assert.Equal(upcoming, AppFixture.OnMainThread(() => Assert.Single(vm.SetlistList).ID));
        }

        [Fact]
        public async Task TappingASetlistOpensItsOverview()
        {
            var id = await SetlistAsync("Morning service", DateTime.Today.AddDays(2), "Amazing Grace", "Be Thou My Vision");

            var vm = await OverviewAsync(id);

            Assert.Equal(new[] { "Amazing Grace", "Be Thou My Vision" }, AppFixture.OnMainThread(() => vm.SetlistSongs.Select(s => s.Title).ToArray()));
            Assert.Equal(id, Core.App.CurrentSetlist.ID);

            // a song tapped opens the setlist at that song, and the rehearsal-mix player is sent that song alone
            var mixes = new List<string>();
            Core.App.Messenger.Register<Core.Messages.UpdateRehearsalMixMessage>(mixes, m => { lock (mixes) mixes.Add(m.Title); });
            try
            {
                await Navigated();
                Execute(vm.ViewSetlistCommand, AppFixture.OnMainThread(() => vm.SetlistSongs[1]));
                var setlist = (SetlistViewModel)(await PageAsync<SetlistPage>()).ViewModel;
                // the page hands its laid-out height to the view model once the first build of its pages is under way
                await Until(() => !setlist.IsBusy && setlist.ChartPages?.Count > 0 && ChartHeight(setlist) > 0 && mixes.Contains("Be Thou My Vision"));
                Assert.Equal("Be Thou My Vision", setlist.CurrentChart.Title);
                // and the title and the chart settings show its own key (D), not the first song's
                Assert.Equal("D", setlist.ChartTitleKey);
                Assert.Equal("D", ((ChartSettingsViewModel)setlist.ChartSettingsViewModel).CurrentKey);
                lock (mixes)
                    Assert.All(mixes, title => Assert.Equal("Be Thou My Vision", title));
            }
            finally
            {
                Core.App.Messenger.Unregister<Core.Messages.UpdateRehearsalMixMessage>(mixes);
            }
        }

        [Fact]
        public async Task ANewSetlistIsCreatedFromItsDetailsAndOpened()
        {
            await ServerJobsTests.SignInNewUserAsync();
            var list = await SetlistsTabAsync();

            Execute(list.CreateSetlistCommand);
            var details = await DetailsAsync("");
            AppFixture.OnMainThread(() => details.SetlistName = "Christmas Eve");
            Execute(details.SubmitButtonCommand);

            var overview = (SetlistOverviewViewModel)(await PageAsync<SetlistOverviewPage>()).ViewModel;
            await Until(() => overview.Setlist?.Title == "Christmas Eve");
            Assert.NotNull(OnServer(overview.Setlist.ID));
        }

        [Fact]
        public async Task EditedDetailsStayLocalUntilSaved()
        {
            var id = await SetlistAsync("Vespers", DateTime.Today.AddDays(3));
            var vm = await OverviewAsync(id);

            await MenuAsync(vm, SetlistEditAction.EditDetails);
            var details = await DetailsAsync("Vespers");
            AppFixture.OnMainThread(() => details.SetlistName = "Sung Vespers");
            Execute(details.SubmitButtonCommand);

            await ClosedAsync<SetlistDetailsPage>();
            await Until(() => vm.Setlist.Title == "Sung Vespers" && vm.HasLocalChanges);
            Assert.Equal("Vespers", OnServer(id).Title);
        }

        [Fact]
        public async Task AServiceTimeIsAddedToANewSetlist()
        {
            await ServerJobsTests.SignInNewUserAsync();
            var list = await SetlistsTabAsync();
            Execute(list.CreateSetlistCommand);
            var details = await DetailsAsync("");

            Execute(details.ServiceTimesSelectedCommand);
            var times = (ServiceTimesViewModel)(await PageAsync<ServiceTimesPage>()).ViewModel;
            // with no times yet, the list opens a new one by itself
            var time = (ServiceTimeDetailsViewModel)(await PageAsync<ServiceTimeDetailsPage>()).ViewModel;
            await Until(() => time.EndTime == new TimeSpan(12, 0, 0));
            AppFixture.OnMainThread(() => time.StartTime = new TimeSpan(9, 30, 0));
            Execute(time.SaveCommand);
            await PageAsync<ServiceTimesPage>();
            await Navigated();
            Execute(times.BackCommand);
            await PageAsync<SetlistDetailsPage>();
            AppFixture.OnMainThread(() => details.SetlistName = "Two services");
            Execute(details.SubmitButtonCommand);

            var overview = (SetlistOverviewViewModel)(await PageAsync<SetlistOverviewPage>()).ViewModel;
            await Until(() => overview.Setlist?.Title == "Two services");
            var saved = Assert.Single(OnServer(overview.Setlist.ID).Times);
            Assert.Equal(new TimeSpan(9, 30, 0), saved.StartTime.TimeOfDay);
        }

        [Fact]
        public async Task ASetlistIsDuplicatedWithItsSongs()
        {
            var id = await SetlistAsync("Lauds", DateTime.Today.AddDays(4), "Doxology");
            var vm = await OverviewAsync(id);

            await MenuAsync(vm, SetlistEditAction.Duplicate);
            var details = await DetailsAsync("Lauds " + AppResources.CopyText);
            Execute(details.SubmitButtonCommand);

            await ClosedAsync<SetlistDetailsPage>();
            Backend.Setlist copy;
            lock (Backend.Store.Current.Lock)
                copy = Backend.Store.Current.Data.Setlists.Single(s => s.CustomerID == OnServer(id).CustomerID && s.ID != id);
            Assert.Equal("Lauds " + AppResources.CopyText, copy.Title);
            Assert.Single(copy.Songs);
        }

        [Fact]
        public async Task ADeletedSetlistLeavesTheCloudAndTheList()
        {
            var id = await SetlistAsync("Compline", DateTime.Today.AddDays(1));
            var vm = await OverviewAsync(id);

            await MenuAsync(vm, SetlistEditAction.Delete);
            await ChooseAsync(AppResources.DeleteText);

            var list = (SetlistsViewModel)(await PageAsync<SetlistsPage>()).ViewModel;
            await Until(() => list.SetlistList?.Any(s => s.ID == id) == false);
            Assert.Null(OnServer(id));
        }

        [Fact]
        public async Task SongsAreReorderedAndRemovedInEditMode()
        {
            var id = await SetlistAsync("Evensong", DateTime.Today.AddDays(6), "Abide with Me", "Rock of Ages", "Shenandoah");
            var vm = await OverviewAsync(id);
            var page = AppFixture.Present();
            SwipeView LastRow() => page.Descendants().OfType<SwipeView>().Single(v => v.BindingContext == vm.SetlistSongs.Last());
            // outside edit mode the Host's screen offers no swipe on a song
            Assert.Empty(AppFixture.OnMainThread(() => TextScreen.SwipeItems(LastRow()).ToList()));

            Execute(vm.ToggleEditModeCommand);
            await Until(() => vm.IsEditing);
            Execute(vm.MoveSongDownCommand, AppFixture.OnMainThread(() => vm.SetlistSongs[0]));
            await Until(() => vm.HasLocalChanges);
            // the swipe item revealed under the last song, tapped on the Host's screen
            AppFixture.OnMainThread(() => { TextScreen.Tap((SwipeItemView)TextScreen.SwipeItems(LastRow()).Single()); return 0; });

            await Until(() => vm.SetlistSongs.Count == 2);
            var local = await LocalAsync(id);
            for (var i = 0; i < 100 && local.Songs.Count > 2; i++)
                local = await LocalAsync(id);
            Assert.Equal(new[] { "Rock of Ages", "Abide with Me" }, local.Songs.OrderBy(s => s.Order).Select(s => s.Title));
            Assert.Equal(3, OnServer(id).Songs.Count);

            // leaving edit mode with changes offers to save them
            Execute(vm.ToggleEditModeCommand);
            await ChooseAsync(AppResources.NotNowText);
            await Until(() => !vm.IsEditing);
        }

        [Fact]
        public async Task TheBuilderAddsACatalogSongToTheOpenSetlist()
        {
            var id = await SetlistAsync("Rehearsal", DateTime.Today.AddDays(2));
            var vm = await OverviewAsync(id);

            await Navigated();
            Execute(vm.AddSongsCommand);
            var page = await PageAsync<SetlistBuilderPage>();
            var builder = (SetlistBuilderViewModel)page.ViewModel;
            await Until(() => builder.AllSongs?.Any(s => s.Name == "Holy, Holy, Holy") == true);
            Execute(builder.AddSongToSetlistCommand, AppFixture.OnMainThread(() => builder.AllSongs.First(s => s.Name == "Holy, Holy, Holy")));

            await Until(() => vm.SetlistSongs.Any(s => s.Title == "Holy, Holy, Holy"), 30);
            Assert.Equal("Holy, Holy, Holy", Assert.Single((await LocalAsync(id)).Songs).Title);
            await Navigated();
            // the header's close icon
            AppFixture.OnMainThread(() => { var close = page.Descendants().OfType<CustomSvgImage>().Single(i => i.GestureRecognizers.Any()); ((TapGestureRecognizer)close.GestureRecognizers[0]).SendTapped(close); return 0; });
            await ClosedAsync<SetlistBuilderPage>();
        }

        [Fact]
        public async Task ChangesAreSavedToTheCloudWithANoteThatTheTeamCanRead()
        {
            var id = await SetlistAsync("Matins", DateTime.Today.AddDays(2), "Be Still, My Soul", "Doxology");
            var vm = await OverviewAsync(id);
            Execute(vm.RemoveSetlistSongCommand, AppFixture.OnMainThread(() => vm.SetlistSongs[0]));
            await Until(() => vm.HasLocalChanges);

            var note = await NotePageAsync(vm, SetlistEditAction.SaveToCloud);
            AppFixture.OnMainThread(() => note.Note = "Dropped the opening song");
            Execute(note.ButtonCommand);

            await ClosedAsync<SetlistNotePage>();
            Assert.Equal("Dropped the opening song", OnServer(id).Comment);
            Assert.Single(OnServer(id).Songs);
            await Until(() => !vm.HasLocalChanges);

            var read = await NotePageAsync(vm, SetlistEditAction.ViewNote);
            await Until(() => read.Note == "Dropped the opening song");
            Assert.True(read.IsReadOnly);
            Execute(read.ButtonCommand);
            await ClosedAsync<SetlistNotePage>();
        }

        [Fact]
        public async Task ASaveOverANewerCloudVersionAsksFirstAndCanOverwriteIt()
        {
            var id = await SetlistAsync("Nones", DateTime.Today.AddDays(2), "Doxology", "Rock of Ages");
            var vm = await OverviewAsync(id);
            Execute(vm.RemoveSetlistSongCommand, AppFixture.OnMainThread(() => vm.SetlistSongs[0]));
            await Until(() => vm.HasLocalChanges);
            lock (Backend.Store.Current.Lock)
            {
                OnServer(id).Version++;
                OnServer(id).Comment = "Saved on another device";
            }

            var note = await NotePageAsync(vm, SetlistEditAction.SaveToCloud);
            Execute(note.ButtonCommand);
            await ChooseAsync(AppResources.OverwriteText);

            await ClosedAsync<SetlistNotePage>();
            Assert.Equal("Rock of Ages", Assert.Single((await LocalAsync(id)).Songs).Title);
            Assert.Single(OnServer(id).Songs);
        }

        [Fact]
        public async Task LocalChangesAreDiscardedByUpdatingFromTheCloud()
        {
            var id = await SetlistAsync("Sext", DateTime.Today.AddDays(2), "Shenandoah");
            var vm = await OverviewAsync(id);
            Execute(vm.RemoveSetlistSongCommand, AppFixture.OnMainThread(() => vm.SetlistSongs[0]));
            await Until(() => vm.HasLocalChanges);

            var note = await NotePageAsync(vm, SetlistEditAction.Restore);
            Execute(note.ButtonCommand);

            await ClosedAsync<SetlistNotePage>();
            await Until(() => !vm.HasLocalChanges && vm.SetlistSongs.Count == 1);
            Assert.False(await LocalAsync(id) is ModifiedSetlist);
        }

        [Fact]
        public async Task TheTeamIsNotified()
        {
            var id = await SetlistAsync("Terce", DateTime.Today.AddDays(2));
            var vm = await OverviewAsync(id);

            await MenuAsync(vm, SetlistEditAction.NotifyTeam);
            await ChooseAsync(AppResources.OKText);

            Assert.Single(OnServer(id).Notified);
        }

        [Fact]
        public async Task AMemberIsAddedToTheTeamAndRemovedWhenFoundBySearchButTheLastAdminStays()
        {
            var id = await SetlistAsync("None", DateTime.Today.AddDays(2));
            lock (Backend.Store.Current.Lock)
            {
                var store = Backend.Store.Current;
                var singer = store.AddUser("singer" + id, "secret1", "Sam", "Singer", "singer" + id + "@example.org");
                store.Data.Memberships.Add(new Backend.Membership { UserAccessID = store.NewID(), CustomerID = OnServer(id).CustomerID, UserID = singer.ID, RoleID = 8 });
            }
            var vm = await OverviewAsync(id);

            AppFixture.OnMainThread(() => vm.TabIndex = 1);
            var team = (SetlistTeamViewModel)vm.SetlistTeamViewModel;
            await Until(() => team.ViewingPeople.Count == 2);
            Execute(team.ToggleSetlistViewerCommand, AppFixture.OnMainThread(() => team.ViewingPeople.Single(p => p.Name == "Sam Singer")));
            await Until(() => OnServer(id).People.Count == 2);
            Execute(team.ToggleSetlistViewerCommand, AppFixture.OnMainThread(() => team.ViewingPeople.Single(p => p.IsAdmin)));
            await ChooseAsync(AppResources.OKText);
            Assert.Equal(2, OnServer(id).People.Count);

            Execute(team.SearchCommand, "sing");
            await Until(() => team.ViewingPeople.Count == 1 && !team.IsBusy);
            Execute(team.ToggleSetlistViewerCommand, AppFixture.OnMainThread(() => team.ViewingPeople.Single()));
            await Until(() => OnServer(id).People.Count == 1);
            AppFixture.OnMainThread(() => vm.TabIndex = 0);
        }

        [Fact]
        public async Task ChartsOfASetlistAreCheckedForUpdates()
        {
            var id = await SetlistAsync("Prime", DateTime.Today.AddDays(2), "Amazing Grace");
            // with a content subscription the checked chart is kept on the device
            lock (Backend.Store.Current.Lock)
                Backend.Store.Current.FindUser(Get<IAccountProvider>().CurrentAccount.UserName).Subscription = new Backend.Subscription { DralalioSubscriptionID = 1, DralalioDateInactive = DateTime.UtcNow.AddDays(30) };
            var vm = await OverviewAsync(id);

            await MenuAsync(vm, SetlistEditAction.CheckForChartUpdates);

            await Until(() => Dialogs.Current?.Message == AppResources.NoChartUpdatesAvailableText);
            Dialogs.Choose(1);

            // with the server unreachable the check says it failed
            try
            {
                Environment.SetEnvironmentVariable("CHARTBUILDER_SERVER", "http://127.0.0.1:1");
                await MenuAsync(vm, SetlistEditAction.CheckForChartUpdates);
                await Until(() => Dialogs.Current?.Message == AppResources.ErrorCheckingForChartUpdatesText);
                Dialogs.Choose(1);
            }
            finally
            {
                Environment.SetEnvironmentVariable("CHARTBUILDER_SERVER", AppFixture.ServerAddress);
            }
        }
    }
}

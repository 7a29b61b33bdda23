using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.ViewModel;
using ChartBuilder.Host;
using ChartBuilder.XForms;
using ChartBuilder.XForms.Pages;
using ChartBuilder.XForms.ViewModels;
using ChartBuilder.XForms.Utility;
using ChartBuilder.XForms.Views;
using PanCardView;
using Xamarin.Forms;
using Xunit;
using static ChartBuilder.Tests.Steps;
using Backend = ChartBuilder.Server;

namespace ChartBuilder.Tests
{
    /// <summary>Viewing charts in a setlist and their settings (jobs 37-45).</summary>
    [Collection("App")]
    public class ChartJobsTests : IDisposable
    {
        public ChartJobsTests() => AppFixture.Reset();

        /// <summary>Leaves the setlist page, as the back button does, so its view model stops listening.</summary>
        public void Dispose() => AppFixture.Run(async () =>
        {
            if (Shell.Current.Navigation.NavigationStack.LastOrDefault() is SetlistPage)
                await Shell.Current.Navigation.PopAsync();
            return 0;
        }).GetAwaiter().GetResult();

        /// <summary>A new user's new setlist of these catalogue songs, saved to the cloud, open on the setlist page.</summary>
        static Task<(SetlistPage Page, SetlistViewModel VM)> OpenSetlistAsync(params string[] titles) => OpenSetlistAsync(true, titles);

        static async Task<(SetlistPage Page, SetlistViewModel VM)> OpenSetlistAsync(bool paid, params string[] titles)
        {
            await ServerJobsTests.SignInNewUserAsync(paid);
            var setlists = Get<ISetlistService>();
            var created = await AppFixture.Run(() => setlists.CreateSetlistAsync("Chart run", DateTime.Today, false, false, false, 0, new List<ServiceTime>()));
            var id = created.Payload.ID;
            foreach (var title in titles)
            {
                var song = (await AppFixture.Run(() => Get<IDralalioService>().SearchAsync(title))).Payload.Songs.First(s => s.Name == title);
                var language = song.Languages.First();
                await AppFixture.Run(() => setlists.AddSetlistSongAsync(id, song.AsSetlistSong(language.ChartLanguageID, song.OriginalKeyID, language.ID)));
            }
            var saved = await AppFixture.Run(() => setlists.UploadModifiedSetlistAsync(id, "songs", true));
            Assert.True(saved.IsSuccess, saved.Message);
            return await ShowSetlistAsync(id, saved.Payload.Version, titles.Length);
        }

        static async Task<(SetlistPage Page, SetlistViewModel VM)> ShowSetlistAsync(int id, int version, int songs)
        {
            var args = new SetlistPageNavigationArgs(id, version).ToNavigationArgs();
            await AppFixture.Run(async () => { await FormsApp.Navigation.NavigateToAsync("///main/setlists"); await FormsApp.Navigation.NavigateToAsync("setlist", args, false); return 0; });
            // laid out as it is shown, by the Host's presenter
            var page = AppFixture.OnMainThread(() => (SetlistPage)Shell.Current.CurrentPage);
            var vm = (SetlistViewModel)page.ViewModel;
            await Until(() => vm.SetlistCharts?.Count == songs && vm.ChartPages?.Count > 0 && !vm.IsBusy);
            await Until(() => ChartHeight(vm) > 0);
            return (page, vm);
        }

        [Fact]
        public async Task ASetlistIsPlayedThroughBySwiping()
        {
            var (page, vm) = await OpenSetlistAsync("Amazing Grace", "Be Thou My Vision");
            Assert.Equal("Amazing Grace", vm.CurrentChart.Title);
            Assert.Contains("G7", Chords(vm));

            // swiped on the chart as the Host's screen offers it: on to the next song, no further than the last, and back
            var cards = AppFixture.OnMainThread(() => page.Descendants().OfType<CardsView>().First());
            AppFixture.OnMainThread(() => { TextScreen.Swipe(cards, 1)(); return 0; });
            await Until(() => vm.CurrentChart.Title == "Be Thou My Vision");
            Assert.Equal(vm.ChartPages.Count - 1, vm.AllChartsPagePosition);
            Assert.DoesNotContain("G7", Chords(vm));
            Assert.Null(AppFixture.OnMainThread(() => TextScreen.Swipe(cards, 1)));

            AppFixture.OnMainThread(() => { TextScreen.Swipe(cards, -1)(); return 0; });
            await Until(() => vm.CurrentChart.Title == "Amazing Grace");
            Assert.Contains("G7", Chords(vm));
        }

        [Fact]
        public async Task AfterARestartInThePagingLayoutCachedChartsOpenInPages()
        {
            var (_, first) = await OpenSetlistAsync("Amazing Grace", "Be Thou My Vision");
            await AppFixture.Run(async () => { await Shell.Current.Navigation.PopAsync(); return 0; });
            var layout = FormsApp.ChartCustomizations.ChartLayout;
            FormsApp.ChartCustomizations.ChartLayout = ChartCustomizationCollections.Layouts.First(l => l.Type == ChartLayout.Paging);
            try
            {
                var (_, vm) = await ShowSetlistAsync(first.Setlist.ID, first.Setlist.Version, 2);
                Assert.All(vm.ChartPages, p => Assert.IsType<PagedChartPage>(p));
                Assert.Equal(new int?[] { 0, 1 }, vm.ChartPages.Select(p => p.ChartIndex).Distinct());
            }
            finally
            {
                FormsApp.ChartCustomizations.ChartLayout = layout;
            }
        }

        static string[] Abbreviations(SetlistViewModel vm) => AppFixture.OnMainThread(() => vm.CurrentChart.Sections.Select(s => s.Abbreviation).ToArray());

        static string Chords(SetlistViewModel vm) => AppFixture.OnMainThread(() => string.Join(" ", vm.CurrentMeasuredChart.MeasuredSections
            .SelectMany(s => s.MeasuredLines).SelectMany(l => l.MeasuredBlocks).Where(b => b.MeasuredChord != null).Select(b => b.MeasuredChord.Text)));

        /// <summary>Opens the chart's settings popover, makes the choices and taps Done, as the user does.</summary>
        static void Settings(SetlistPage page, SetlistViewModel vm, Action choose) => AppFixture.OnMainThread(() =>
        {
            vm.ToggleShowChartSettingsCommand.Execute(null);
            choose();
            page.Descendants().OfType<ChartSettingsView>().First().Descendants().OfType<Button>().First(b => b.Text == AppResources.DoneText).SendClicked();
            return 0;
        });

        [Fact]
        public async Task TheKeyAndCapoTransposeTheChart()
        {
            var (page, vm) = await OpenSetlistAsync("Amazing Grace");
            var settings = (ChartSettingsViewModel)vm.ChartSettingsViewModel;
            Assert.StartsWith("G ", Chords(vm));

            Settings(page, vm, () => settings.SelectKeyCommand.Execute(settings.Keys.First(k => k.Value == "A")));
            await Until(() => Chords(vm).StartsWith("A "));
            Assert.Contains("F#m", Chords(vm));
            Assert.Equal("A", vm.CurrentChart.SetlistSong.Key);

            Settings(page, vm, () => settings.SelectFretCommand.Execute(settings.Frets.First(f => f.Value == "2")));
            await Until(() => Chords(vm).StartsWith("G "));
            Assert.Equal(2, vm.ChartTitleCapoFret);

            // the capo row's own choice beside the frets takes the capo off
            Settings(page, vm, () =>
            {
                page.Descendants().OfType<ChartSettingsView>().First().Descendants().OfType<ChartBuilder.XForms.Controls.ToggleButton>().First(b => b.Text == AppResources.NoneText).SendClicked();
                settings.SelectKeyCommand.Execute(settings.Keys.First(k => k.Value == "B"));
                settings.ToggleIsFlatCommand.Execute(null);
            });
            await Until(() => Chords(vm).StartsWith("Bb ") && vm.CurrentChart.SetlistSong.Key == "Bb");
            Assert.Null(vm.ChartTitleCapoFret);
        }

        [Fact]
        public async Task DisplayPreferencesAreSavedAndRemeasureTheChart()
        {
            var (page, vm) = await OpenSetlistAsync("Amazing Grace");
            var before = AppFixture.OnMainThread(() => vm.CurrentMeasuredChart.MeasuredSections[1].Height);
            var preferences = AppFixture.OnMainThread(() => page.Descendants().OfType<ChartPreferencesView>().First());
            var prefsVM = (ChartPreferencesViewModel)preferences.BindingContext;
            try
            {
                AppFixture.OnMainThread(() =>
                {
                    vm.ToggleShowChartCustomizationsCommand.Execute(null);
                    preferences.Descendants().OfType<Button>().First(b => (b.BindingContext as ChartFontViewModel)?.ChartFontSize == ChartFontSize.ExtraLarge).SendClicked();
                    preferences.Descendants().OfType<Button>().First(b => b.Text == AppResources.DoneText).SendClicked();
                    return 0;
                });
                await Until(() => vm.CurrentMeasuredChart.MeasuredSections[1].Height > before);
                var saved = await AppFixture.Run(() => Get<IChartCustomizationsService>().GetAsync());
                Assert.Equal(ChartFontSize.ExtraLarge, saved.ChartFontSize);
            }
            finally
            {
                AppFixture.OnMainThread(() => { prefsVM.UpdateFontSizeCommand.Execute(prefsVM.ChartFonts.First(f => f.ChartFontSize == ChartFontSize.Standard)); prefsVM.SaveSettings(); return 0; });
                await Until(() => FormsApp.ChartCustomizations.ChartFontSize == ChartFontSize.Standard);
            }
        }

        /// <summary>Waits for the dialog that says this and answers it.</summary>
        static async Task AnswerDialogAsync(string text, string choice)
        {
            await Until(() => (Dialogs.Current?.Title + Dialogs.Current?.Message).Contains(text));
            Dialogs.Choose(Array.IndexOf(Dialogs.Current.Choices, choice) + 1);
        }

        [Fact]
        public async Task TheCurrentChartIsCheckedForUpdates()
        {
            var (page, vm) = await OpenSetlistAsync("Amazing Grace");
            var check = (Action)(() => AppFixture.OnMainThread(() =>
            {
                vm.ToggleShowChartSettingsCommand.Execute(null);
                page.Descendants().OfType<ChartSettingsView>().First().Descendants().OfType<Button>().First(b => b.Text == AppResources.CheckForChartUpdatesText).SendClicked();
                return 0;
            }));

            check();
            await AnswerDialogAsync(AppResources.NoChartUpdatesAvailableText, AppResources.OKText);

            var outdated = vm.CurrentChart.OriginalChart;
            outdated.Version = 0;
            check();
            await Until(() => vm.CurrentChart.OriginalChart != outdated && !vm.IsBusy);
            Assert.Equal(1, vm.CurrentChart.OriginalChart.Version);

            // with the server unreachable the check says it failed
            try
            {
                Environment.SetEnvironmentVariable("CHARTBUILDER_SERVER", "http://127.0.0.1:1");
                check();
                await AnswerDialogAsync(AppResources.ErrorCheckingForChartUpdatesText, AppResources.OKText);
                // offline, a chart asked for in any version is the one kept on the device
                var kept = await AppFixture.Run(() => Get<IChartService>().GetChartAsync(vm.CurrentChart.OriginalChart.ChartLanguageID));
                Assert.True(kept.IsSuccess && kept.Payload != null);
            }
            finally
            {
                Environment.SetEnvironmentVariable("CHARTBUILDER_SERVER", AppFixture.ServerAddress);
            }
        }

        [Fact]
        public async Task TappingASectionScrollsToItOrSeeksThePlayer()
        {
            var (page, vm) = await OpenSetlistAsync("Amazing Grace");
            var section = AppFixture.OnMainThread(() => vm.CurrentMeasuredChart.MeasuredSections[2]);
            var pushed = new List<RehearsalMixSectionPushMessage>();
            var recipient = new object();
            ChartBuilder.Core.App.Messenger.Register<RehearsalMixSectionPushMessage>(recipient, m => pushed.Add(m));
            var list = AppFixture.OnMainThread(() => page.Descendants().OfType<ListView>().First(l => l.ItemsSource is System.Collections.IEnumerable items && items.Cast<object>().Contains(section)));
            var sectionView = AppFixture.OnMainThread(() => ((ITemplatedItemsView<Cell>)list).TemplatedItems.OfType<ViewCell>().First(c => c.BindingContext == section).View);
            // other scrolls (the page's first section when it opened, or a delayed repeat) may come after this one: record only whether it came
            var scrolled = false;
            list.ScrollToRequested += (sender, e) => scrolled |= ((ITemplatedItemsListScrollToRequestedEventArgs)e).Item == section;
            var player = FormsApp.ChartCustomizations.IsRehearsalMixPlayerEnabled;
            try
            {
                FormsApp.ChartCustomizations.IsRehearsalMixPlayerEnabled = true;
                // a single tap on the Host's screen seeks the player; the section's loop waits for a double tap
                AppFixture.OnMainThread(() => { TextScreen.Tap(sectionView, 1); return 0; });
                Assert.Equal(section.ID, pushed.Single().SongSectionID);
                Assert.False(pushed.Single().ToggleLoopSection);

                FormsApp.ChartCustomizations.IsRehearsalMixPlayerEnabled = false;
                AppFixture.OnMainThread(() => { scrolled = false; vm.SectionTappedCommand.Execute(section); return 0; });
                await Until(() => scrolled);
            }
            finally
            {
                FormsApp.ChartCustomizations.IsRehearsalMixPlayerEnabled = player;
                ChartBuilder.Core.App.Messenger.Unregister<RehearsalMixSectionPushMessage>(recipient);
            }
        }

        [Fact]
        public async Task TheSongMapIsEditedAndKeptInTheSetlist()
        {
            var (page, vm) = await OpenSetlistAsync("Amazing Grace");
            // the setlist saved to the cloud names each section by its own type, as the song's preview does
            Assert.Equal(new[] { "I", "V1", "V2", "E" }, Abbreviations(vm));
            var sections = AppFixture.OnMainThread(() => vm.CurrentMeasuredChart.MeasuredSections.Count);
            var ending = AppFixture.OnMainThread(() => vm.DefaultArrangementSections.Last());

            AppFixture.OnMainThread(() => { vm.EnterArrangementEditModeCommand.Execute(null); return 0; });
            await Until(() => vm.IsInArrangementEditMode && vm.CanRemoveSection);
            AppFixture.OnMainThread(() => { vm.RemoveArrangementSectionCommand.Execute(vm.CurrentMeasuredChart.MeasuredSections[1]); return 0; });
            await Until(() => vm.CurrentMeasuredChart.MeasuredSections.Count == sections - 1);
            AppFixture.OnMainThread(() => { vm.AddArrangementSectionCommand.Execute(vm.CurrentMeasuredChart.MeasuredSections[0]); vm.SelectArrangementSectionCommand.Execute(ending); return 0; });
            await Until(() => vm.CurrentMeasuredChart.MeasuredSections.Count == sections);
            AppFixture.OnMainThread(() => { vm.ExitArrangementEditModeCommand.Execute(null); return 0; });
            await AnswerDialogAsync(AppResources.SaveSongMapChangesText, AppResources.NotNowText);

            var local = await AppFixture.Run(() => Get<ISetlistService>().GetSetlistAsync(vm.Setlist.ID));
            Assert.Equal(new[] { 101, 104, 103, 104 }, local.Payload.Songs[0].Sections.Select(x => x.SongSectionID));
        }

        static async Task AnswerPopupAsync(string text)
        {
            await Until(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.LastOrDefault() is UserInputPopupPage);
            AppFixture.OnMainThread(() =>
            {
                var input = (IUserInputViewModel)Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Last().BindingContext;
                input.UserInput = text;
                input.DoneCommand.Execute(null);
                return 0;
            });
        }

        [Fact]
        public async Task ANamedArrangementIsSavedSelectedAndRenamed()
        {
            var (page, vm) = await OpenSetlistAsync("Amazing Grace");
            var arrangements = (ArrangementsViewModel)vm.ArrangementsViewModel;
            var sections = AppFixture.OnMainThread(() => vm.CurrentMeasuredChart.MeasuredSections.Count);

            AppFixture.OnMainThread(() => { vm.SaveArrangementAsNewCommand.Execute(null); return 0; });
            await AnswerPopupAsync("Short");
            await Until(() => arrangements.SelectedArrangement?.Title == "Short");
            var id = arrangements.SelectedArrangement.ID;
            Assert.Equal(id, vm.CurrentChart.SetlistSong.ArrangementID);

            // the rows of My Arrangements: Default brings back the chart's own sections, kept in the setlist
            var view = AppFixture.OnMainThread(() => page.Descendants().OfType<ArrangementsView>().First());
            var tap = (Action<View>)(row => AppFixture.OnMainThread(() => { TextScreen.Tap(row, 1); return 0; }));
            tap(AppFixture.OnMainThread(() => view.Descendants().OfType<UneditableItemRowView>().Single()));
            await Until(() => vm.CurrentChart.SetlistSong.ArrangementID == 0 && vm.CurrentMeasuredChart.MeasuredSections.Count == sections && !vm.IsBusy);
            var local = await AppFixture.Run(() => Get<ISetlistService>().GetSetlistAsync(vm.Setlist.ID));
            Assert.Equal(new[] { 101, 102, 103, 104 }, local.Payload.Songs[0].Sections.Select(x => x.SongSectionID));

            var row = AppFixture.OnMainThread(() => view.Descendants().OfType<EditableItemRowView>().Single());
            tap(row);
            await Until(() => vm.CurrentChart.SetlistSong.ArrangementID == id && !vm.IsBusy);
            Assert.Equal(new[] { "I", "V1", "V2", "E" }, Abbreviations(vm));
            AppFixture.OnMainThread(() => { view.Descendants().OfType<Button>().First(b => b.Text == AppResources.EditText).SendClicked(); return 0; });
            await Until(() => row.IsEditing);
            AppFixture.OnMainThread(() => { row.EditNameCommand.Execute(row.BindingContext); return 0; });
            await AnswerPopupAsync("Short version");
            await Until(() => arrangements.SelectedArrangement.Title == "Short version");
            lock (Backend.Store.Current.Lock)
                Assert.Equal(new[] { 101, 102, 103, 104 }, Backend.Store.Current.Data.Arrangements.Single(a => a.ID == id && a.Title == "Short version").Sections.Select(x => x.SongSectionID));
        }

        [Fact]
        public async Task SheetMusicIsChosenInsteadOfTheChordChart()
        {
            var (page, vm) = await OpenSetlistAsync("Amazing Grace");
            var settings = (ChartSettingsViewModel)vm.ChartSettingsViewModel;
            Assert.Equal(0, settings.ChartSelection.Value);

            Settings(page, vm, () => settings.ChartSelection = settings.ChartSelections.First(c => c.Title.StartsWith("Lead sheet in G")));
            await Until(() => vm.ChartPages[vm.AllChartsPagePosition] is BasePdfPage && !vm.IsBusy);
            var pdf = vm.ChartPages[vm.AllChartsPagePosition];
            var image = SkiaSharp.SKBitmap.Decode(((pdf as ScrolledPdfPage)?.PdfViewModels.First() ?? ((PagedPdfPage)pdf).PdfViewModel).ImagePath);
            Assert.True(image.Width > 100 && image.Pixels.Any(p => p.Red < 128), "the lead sheet's first page is drawn");

            Settings(page, vm, () => settings.ChartSelection = settings.ChartSelections.First(c => c.Value == 0));
            await Until(() => !(vm.ChartPages[vm.AllChartsPagePosition] is BasePdfPage) && !vm.IsBusy);
        }

        static string Lyrics(SetlistViewModel vm) => AppFixture.OnMainThread(() => string.Concat(vm.CurrentMeasuredChart.MeasuredSections
            .SelectMany(s => s.MeasuredLines).SelectMany(l => l.MeasuredBlocks).Select(b => b.MeasuredLyric?.Lyric)));

        [Fact]
        public async Task TheChartIsShownInAnotherLanguage()
        {
            var (page, vm) = await OpenSetlistAsync("Amazing Grace");
            var settings = (ChartSettingsViewModel)vm.ChartSettingsViewModel;
            Assert.StartsWith("Amazing grace!", Lyrics(vm));
            Assert.True(settings.ShouldShowLanguageOptions);

            Settings(page, vm, () => settings.SelectLanguageCommand.Execute(settings.Languages.First(l => l.Abbreviation == "es")));
            await Until(() => Lyrics(vm).StartsWith("Gracia sin par") && !vm.IsBusy);
            Assert.StartsWith("G ", Chords(vm));
            var local = await AppFixture.Run(() => Get<ISetlistService>().GetSetlistAsync(vm.Setlist.ID));
            Assert.Equal(vm.CurrentChart.ID, local.Payload.Songs[0].ChartLanguageID);
        }

        [Fact]
        public async Task WithoutASubscriptionChartsArePlaceholdersAndNamedArrangementsAreLocked()
        {
            var (page, vm) = await OpenSetlistAsync(false, "Amazing Grace");
            Assert.True(vm.CurrentChart.IsPlaceholder);
            Assert.True(vm.ShowSubscribe);
            Assert.DoesNotContain("G7", Chords(vm));

            AppFixture.OnMainThread(() => { ((ArrangementsViewModel)vm.ArrangementsViewModel).OpenArrangementSelection(); return 0; });
            await AnswerDialogAsync(AppResources.NamedArrangementCloudSubscriptionText, AppResources.OKText);
            Assert.False(vm.ArrangementsViewModel.IsArrangementSelectionShowing);
        }
    }
}

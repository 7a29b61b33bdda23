using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ChartBuilder.Core.Annotations;
using ChartBuilder.Core.Data;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms;
using ChartBuilder.XForms.ViewModels;
using ChartBuilder.XForms.Views;
using GalaSoft.MvvmLight.Ioc;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xunit;
using static ChartBuilder.Tests.Steps;
using Backend = ChartBuilder.Server;

namespace ChartBuilder.Tests
{
    /// <summary>Annotations drawn on a chart, annotation sets, and the rehearsal-mix player.</summary>
    [Collection("App")]
    public class MediaJobsTests
    {
        public MediaJobsTests() => AppFixture.Reset();

        static string _userName;

        /// <summary>A paid user and the chart of Amazing Grace, as the chart page loads it.</summary>
        static async Task<Chart> OpenChartAsync()
        {
            _userName = await ServerJobsTests.SignInNewUserAsync(paid: true);
            var song = (await AppFixture.Run(() => Get<IDralalioService>().SearchAsync("grace"))).Payload.Songs.First(s => s.Name == "Amazing Grace");
            var chart = await AppFixture.Run(() => Get<IChartService>().GetChartAsync(song.Languages.First().ChartLanguageID, songID: song.ID));
            Assert.True(chart.IsSuccess, chart.Message);
            return chart.Payload;
        }

        /// <summary>The annotations of a chart page (ChartViewModelBase resolves one per page).</summary>
        static async Task<AnnotationsViewModel> AnnotationsFor(Chart chart)
        {
            var vm = (AnnotationsViewModel)SimpleIoc.Default.GetInstanceWithoutCaching<IAnnotationsViewModel>();
            await AppFixture.Run(async () => { await vm.InitializeAsync(false, chart); return 0; });
            return vm;
        }

        /// <summary>Runs a command on the main thread and types the name into the popup it opens, as a user would.</summary>
        static async Task Named(Action command, string name)
        {
            AppFixture.OnMainThread(() => { command(); return 0; });
            var popup = await Until(() => AppFixture.OnMainThread(() => PopupNavigation.Instance.PopupStack.LastOrDefault()));
            AppFixture.OnMainThread(() =>
            {
                var input = (IUserInputViewModel)popup.BindingContext;
                input.UserInput = name;
                input.DoneCommand.Execute(null);
                return 0;
            });
            await Until(() => AppFixture.OnMainThread(() => PopupNavigation.Instance.PopupStack.Count == 0));
        }

        static async Task<T> Until<T>(Func<T> value, int seconds = 20, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            for (var i = 0; i < seconds * 20; i++, await Task.Delay(50))
                if (value() is T v && !Equals(v, default(T)))
                    return v;
            throw new TimeoutException("line " + line);
        }

        static Backend.Annotation[] CloudAnnotations(int contentID)
        {
            lock (Backend.Store.Current.Lock)
                return Backend.Store.Current.Data.Annotations.Where(a => a.ContentID == contentID && a.UserID == Backend.Store.Current.FindUser(_userName).ID).ToArray();
        }

        [Fact]
        public async Task AStrokeDrawnOnTheChartIsSavedToTheCloud()
        {
            var chart = await OpenChartAsync();
            var vm = await AnnotationsFor(chart);
            AppFixture.OnMainThread(() => { vm.OpenToolbarCommand.Execute(null); return 0; });
            await Until(() => vm.IsToolbarOpen);
            var canvas = AppFixture.OnMainThread(() =>
            {
                var view = new AnnotationDrawingView { AnnotationsViewModel = vm, ContentID = chart.SongID, AnnotationID = chart.Sections.First().ID };
                return ((Grid)view.Content).Children.OfType<SKCanvasView>().Single();
            });

            // a view laid out before its annotations are bound paints nothing
            await AppFixture.Run(() => { ((Grid)new AnnotationDrawingView().Content).Children.OfType<SKCanvasView>().Single().Layout(new Rectangle(0, 0, 100, 100)); return Task.FromResult(0); });
            // the text tool taps only this chart's texts: one with the same section in another chart is left alone
            var elsewhere = new TextAnnotation("Coda", 20, new Coordinate(100, 100), "#000000", chart.Sections.First().ID, chart.SongID + 1);
            AppFixture.OnMainThread(() =>
            {
                var tool = vm.SelectedTool;
                vm.AddAnnotation(elsewhere);
                vm.SelectedTool = DrawingTool.TextEntry;
                canvas.SendTouch(new SKTouchEventArgs(1, SKTouchAction.Pressed, new SKPoint(110, 95), true));
                canvas.SendTouch(new SKTouchEventArgs(1, SKTouchAction.Released, new SKPoint(110, 95), false));
                vm.DeleteAnnotation(elsewhere);
                vm.SelectedTool = tool;
                return 0;
            });
            Assert.False(elsewhere.IsHidden);
            // a path kept as SVG path data is scaled as a path of points is
            using (var svgPath = new DrawingPath { SvgPathData = "M0 0 L10 10" }.ToSKPath(2, 3))
                Assert.Equal(new SKRect(0, 0, 20, 30), svgPath.Bounds);

            AppFixture.OnMainThread(() =>
            {
                canvas.SendTouch(new SKTouchEventArgs(1, SKTouchAction.Pressed, new SKPoint(10, 10), true));
                canvas.SendTouch(new SKTouchEventArgs(1, SKTouchAction.Moved, new SKPoint(60, 30), true));
                canvas.SendTouch(new SKTouchEventArgs(1, SKTouchAction.Released, new SKPoint(60, 30), false));
                return 0;
            });
            Assert.True(vm.CanUndoAnnotations);
            await Named(() => vm.FinishEditingCommand.Execute(null), "Bowing");

            var saved = await Until(() => CloudAnnotations(chart.SongID).SingleOrDefault(a => a.Title == "Bowing"));
            Assert.Contains("\"DrawingTool\":0", saved.Text);
            await Until(() => !vm.IsToolbarOpen);
        }

        [Fact]
        public async Task AnAnnotationSetIsRenamedDuplicatedAndDeleted()
        {
            var chart = await OpenChartAsync();
            var vm = await AnnotationsFor(chart);

            await Named(() => vm.CreateAnnotationCommand.Execute(null), "Strings");
            var strings = await Until(() => vm.AnnotationOptions.FirstOrDefault(o => o.Title == "Strings"));
            await Named(() => vm.EditNameCommand.Execute(strings), "Violins");
            await Until(() => CloudAnnotations(chart.SongID).Any(a => a.Title == "Violins"));
            await Named(() => vm.DuplicateCommand.Execute(strings), "Violas");
            var violas = await Until(() => vm.SelectedAnnotationOption is AnnotationOptionViewModel o && o.Title == "Violas" ? o : null);

            AppFixture.OnMainThread(() => { vm.DeleteAnnotationCommand.Execute(violas); return 0; });
            await Until(() => !vm.AnnotationOptions.Contains(violas) && vm.SelectedAnnotationOption == strings);

            Assert.Equal(new[] { "Violins" }, CloudAnnotations(chart.SongID).Select(a => a.Title));

            // the "None" row of the annotations view turns the set off
            AppFixture.OnMainThread(() =>
            {
                ChartBuilder.Host.TextScreen.Tap(new AnnotationsView { BindingContext = vm }.Descendants().OfType<UneditableItemRowView>().Single(), 1);
                return 0;
            });
            await Until(() => vm.SelectedAnnotationOption == null);

            // a set kept on the device for the chart's other language is neither listed nor deleted with this language's
            var otherLanguage = new ChartAnnotation
            {
                ID = 5000, ContentID = chart.SongID, ChartLanguageID = chart.ChartLanguageID + 1, ContentType = ChartContentType.DralalioChart,
                Title = "Other language", IsMigrated = true,
            };
            await Get<IAnnotationRepository>().SaveAsync(otherLanguage, ContextType.User);
            var listed = await AppFixture.Run(() => Get<IAnnotationService>().GetAnnotationListAsync(chart.SongID, chart.ChartLanguageID, ChartContentType.DralalioChart));
            Assert.DoesNotContain(listed.Payload, a => a.ID == 5000);
            Assert.True(await Get<IAnnotationRepository>().ExistsAsync(5000, ContextType.User));
        }

        [Fact]
        public async Task AnAnnotationKeptOnTheDeviceIsUploadedOnSignIn()
        {
            var chart = await OpenChartAsync();
            var local = new ChartAnnotation
            {
                ID = -1, ContentID = chart.SongID, ChartLanguageID = chart.ChartLanguageID, ContentType = ChartContentType.DralalioChart,
                Title = "Written offline", HasLocalChanges = true, IsMigrated = true,
            };
            await Get<IAnnotationRepository>().SaveAsync(local, ContextType.User);

            await AppFixture.Run(() => Get<IAuthenticationService>().AuthenticateAsync(_userName, "secret1"));

            var uploaded = await Until(() => CloudAnnotations(chart.SongID).SingleOrDefault(a => a.Title == "Written offline"));
            var kept = await Until(() => Get<IAnnotationRepository>().GetAsync(uploaded.ID, ContextType.User).Result);
            Assert.False(kept.HasLocalChanges);
            Assert.False(await Get<IAnnotationRepository>().ExistsAsync(-1, ContextType.User));

            // a chart page shown before its chart has loaded takes the sync's message
            var loading = (AnnotationsViewModel)SimpleIoc.Default.GetInstanceWithoutCaching<IAnnotationsViewModel>();
            await AppFixture.Run(() =>
            {
                loading.RegisterEvents();
                ChartBuilder.Core.App.Messenger.Send(new AnnotationsSyncedMessage(new[] { uploaded.ID }));
                loading.UnregisterEvents();
                return Task.FromResult(0);
            });
        }

        [Fact]
        public async Task TheRehearsalMixPlaysThePartAndMixChosen()
        {
            var first = await OpenChartAsync();
            var well = (await AppFixture.Run(() => Get<IDralalioService>().SearchAsync("well"))).Payload.Songs.First(s => s.Name == "It Is Well with My Soul");
            var chart = (await AppFixture.Run(() => Get<IChartService>().GetChartAsync(well.Languages.First().ChartLanguageID, songID: well.ID))).Payload;
            var enabled = FormsApp.ChartCustomizations.IsRehearsalMixPlayerEnabled;
            FormsApp.ChartCustomizations.IsRehearsalMixPlayerEnabled = true;
            var vm = (RehearsalMixViewModel)SimpleIoc.Default.GetInstanceWithoutCaching<IRehearsalMixViewModel>();
            var firstShown = false;
            vm.PropertyChanged += (s, e) => firstShown |= e.PropertyName == nameof(vm.Title) && vm.Title == first.Title;
            // as a setlist moved on from its first song: that song's update is still under way when the second's comes
            AppFixture.OnMainThread(() =>
            {
                foreach (var song in new[] { first, chart })
                    ChartBuilder.Core.App.Messenger.Send(new UpdateRehearsalMixMessage(song, 0, 0, 20, song.OriginalKeyID, 0, true, true));
                return 0;
            });
            await Until(() => !vm.IsBusy);
            Assert.False(firstShown);
            var rhythm = vm.PartCategories.First(c => c.Title == "Rhythm");

            AppFixture.OnMainThread(() => { vm.PartCategorySelectedCommand.Execute(rhythm); return 0; });
            var bass = vm.Parts.First(p => p.Title == "Bass");
            AppFixture.OnMainThread(() => { vm.PartSelectedCommand.Execute(bass); return 0; });
            await Until(() => !vm.IsReferenceTrack);
            // the mix button does nothing while the part's stem is still being chosen: press it until it takes
            await Until(() => AppFixture.OnMainThread(() => { if (vm.IsUpMix) vm.ToggleMixCommand.Execute(null); return !vm.IsUpMix; }));
            AppFixture.OnMainThread(() => { vm.PlayPauseCommand.Execute(null); return 0; });
            await Until(() => vm.PlayheadPercentage > 0.05);
            AppFixture.OnMainThread(() => { vm.PlayPauseCommand.Execute(null); return 0; });
            await Until(() => !vm.IsPlaying);

            // the second song's stem (the stand-in's stem IDs are song * 100 + part and key)
            Assert.Contains(Directory.EnumerateFiles(Path.Combine(AppFixture.DataFolder, "Cache", "RehearsalMix")), f => f.EndsWith("-minus") && int.Parse(Path.GetFileName(f).Split('-')[0]) / 100 == chart.SongID);
            vm.Dispose();
            FormsApp.ChartCustomizations.IsRehearsalMixPlayerEnabled = enabled;
        }
    }
}

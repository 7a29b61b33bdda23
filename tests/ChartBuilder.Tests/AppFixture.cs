using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Host;
using ChartBuilder.XForms;
using Xamarin.Forms;
using Xunit;

namespace ChartBuilder.Tests
{
    /// <summary>
    /// The program as the Host starts it: the stand-in server in this process, then FormsApp through the
    /// Host's initializer on a main thread of its own that keeps running the app's main-thread queue.
    /// </summary>
    public static class AppFixture
    {
        static readonly Lazy<FormsApp> Started = new Lazy<FormsApp>(Start, LazyThreadSafetyMode.ExecutionAndPublication);
        static Presenter _presenter;

        public static string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "chartbuilder-tests-" + Guid.NewGuid().ToString("N"));
        public static string ServerAddress { get; private set; }
        public static FormsApp App => Started.Value;
        /// <summary>Where the program's start led, before any test acted.</summary>
        public static string FirstLocation { get; private set; }
        public static Page FirstPage { get; private set; }

        static FormsApp Start()
        {
            Directory.CreateDirectory(DataFolder);
            Environment.SetEnvironmentVariable("CHARTBUILDER_DATA", DataFolder);
            ServerAddress = ChartBuilder.Server.Program.Start().GetAwaiter().GetResult().BaseAddress;
            Environment.SetEnvironmentVariable("CHARTBUILDER_SERVER", ServerAddress);

            var ready = new TaskCompletionSource<FormsApp>();
            var mainThread = new Thread(() =>
            {
                HostPlatform.Init();
                HostPlatform.Loop.Busy = () => HttpMessagePipelineFactory.Pending;
                try
                {
                    var app = new FormsApp(new HostInitializer());
                    _presenter = new Presenter(app);
                    app.SendStart();
                    app.SendResume();
                    HostPlatform.Loop.RunUntil(Task.Run(async () => { while (!FormsApp.IsInitialized) await Task.Delay(20); }), TimeSpan.FromSeconds(30));
                    FirstPage = _presenter.Present();
                    HostPlatform.Loop.Settle();
                    FirstLocation = Shell.Current.CurrentState.Location.OriginalString;
                    ready.SetResult(app);
                }
                catch (Exception ex)
                {
                    ready.SetException(ex);
                }
                HostPlatform.Loop.RunUntil(new TaskCompletionSource<bool>().Task);
            }) { IsBackground = true, Name = "main" };
            mainThread.Start();
            return ready.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Each test starts on a settled app: dialogs another test left open are answered with their last
        /// choice, and popups and modal pages are closed, as a user would before the next job.
        /// </summary>
        public static void Reset()
        {
            var app = App;
            // a playback device followed by an earlier test would open its own setlist over this test's pages
            OnMainThread(() =>
            {
                var sync = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<ChartBuilder.Core.Services.IPlaybackSyncService>();
                if (sync.IsActive || sync.IsConnected || sync.IsTryingToReconnect)
                {
                    sync.TogglePlaybackSync(false);
                    sync.Disconnect();
                }
                return 0;
            });
            for (var i = 0; i < 20; i++)
            {
                while (Dialogs.Current is Dialogs.Dialog dialog && Dialogs.Choose(dialog.Choices.Length)) { }
                var open = OnMainThread(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count + app.MainPage.Navigation.ModalStack.Count);
                if (open == 0 && Dialogs.Current == null)
                    break;
                Run(async () =>
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(false);
                    while (app.MainPage.Navigation.ModalStack.Count > 0)
                        await app.MainPage.Navigation.PopModalAsync(false);
                    return 0;
                }).Wait(TimeSpan.FromSeconds(10));
            }
        }

        /// <summary>Runs on the app's main thread, as the platform would, and shows the page navigated to.</summary>
        public static T OnMainThread<T>(Func<T> func)
        {
            var app = App;
            T result = default;
            HostPlatform.Loop.Send(_ => result = func(), null);
            return result;
        }

        /// <summary>Runs the app's own async work on its main thread, as a command of a page would.</summary>
        public static Task<T> Run<T>(Func<Task<T>> work)
        {
            var app = App;
            var done = new TaskCompletionSource<T>();
            HostPlatform.Loop.Post(async _ =>
            {
                try { done.SetResult(await work()); }
                catch (Exception ex) { done.SetException(ex); }
            }, null);
            return done.Task;
        }

        public static Page Present() => OnMainThread(() => _presenter.Present());
    }

    /// <summary>The steps every job's test takes on the running app.</summary>
    public static class Steps
    {
        public static T Get<T>() where T : class => GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<T>();

        public static void Execute(ICommand command, object parameter = null) => AppFixture.OnMainThread(() => { command.Execute(parameter); return 0; });

        public static async Task Until(Func<bool> condition, int seconds = 20)
        {
            for (var i = 0; i < seconds * 20 && !AppFixture.OnMainThread(condition); i++)
                await Task.Delay(50);
            Assert.True(AppFixture.OnMainThread(condition), AppFixture.Present()?.GetType().Name + " " + Dialogs.Current?.Title + " " + Dialogs.Current?.Message);
        }

        /// <summary>Waits until the navigation service takes a navigation again, as a user's next tap comes: it drops one begun within 200 ms of the last.</summary>
        public static Task Navigated() =>
            Until(() => !(bool)typeof(ChartBuilder.XForms.Navigation.NavigationService).GetField("_isNavigating", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null));

        /// <summary>The chart height the setlist page has handed its view model (300 ms after a size change); a chart replaced before that is not drawn.</summary>
        public static double ChartHeight(ChartBuilder.XForms.ViewModels.SetlistViewModel vm) =>
            (double)typeof(ChartBuilder.XForms.ViewModels.SetlistViewModel).GetField("_currentChartContainerHeight", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(vm);
    }

    /// <summary>Tests that share the one running app and its signed-in account run one after another.</summary>
    [CollectionDefinition("App")]
    public class AppCollection { }
}

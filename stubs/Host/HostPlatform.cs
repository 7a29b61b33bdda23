// Stands in for Xamarin.Forms' Android platform (Forms.Init): platform services, device info, the main-thread loop.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ChartBuilder.Host
{
    public static class HostPlatform
    {
        public const double ScreenWidth = 400;
        public const double ScreenHeight = 800;

        public static UiLoop Loop { get; private set; }

        public static void Init()
        {
            Loop = new UiLoop();
            SynchronizationContext.SetSynchronizationContext(Loop);
            Device.PlatformServices = new HostPlatformServices(Loop);
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, HostSystemResourcesProvider>();
            // Page.DisplayAlert and DisplayActionSheet only send these messages: the platform shows them.
            MessagingCenter.Subscribe<Page, AlertArguments>(Loop, Page.AlertSignalName, async (page, alert) =>
                alert.SetResult(await Dialogs.ShowAsync(alert.Title, alert.Message, alert.Accept, alert.Cancel) == alert.Accept));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(Loop, Page.ActionSheetSignalName, async (page, sheet) =>
                sheet.SetResult(await Dialogs.ShowAsync(sheet.Title, null, new[] { sheet.Destruction }.Concat(sheet.Buttons).Append(sheet.Cancel).ToArray())));
        }
    }

    // The app's main thread: a queue of work, run by the thread that made it while it waits in RunUntil or Settle.
    public class UiLoop : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback callback, object state)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();

        public Thread Thread { get; } = Thread.CurrentThread;

        public bool IsInvokeRequired => Thread.CurrentThread != Thread;

        public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        // Runs queued work until the task completes or the timeout passes; true when the task completed.
        public bool RunUntil(Task task, TimeSpan? timeout = null)
        {
            var deadline = DateTime.UtcNow + (timeout ?? Timeout.InfiniteTimeSpan);
            while (!task.IsCompleted)
            {
                if (timeout.HasValue && DateTime.UtcNow > deadline)
                    return false;
                RunOne(20);
            }
            return true;
        }

        // Work the app waits for outside this queue, such as network requests.
        public Func<bool> Busy { get; set; } = () => false;

        // Runs queued work until none has come for the quiet time and the app waits for nothing, or the longest time has passed.
        // Work on other threads counts only for the first seconds: a timer's ticks would keep it busy for ever.
        public void Settle(int quietMilliseconds = 300, int otherThreadsMilliseconds = 3000, int longestMilliseconds = 15000)
        {
            var start = DateTime.UtcNow;
            var otherThreadsWork = ThreadPool.CompletedWorkItemCount;
            while (true)
            {
                var elapsed = (DateTime.UtcNow - start).TotalMilliseconds;
                if (elapsed > longestMilliseconds)
                    return;
                if (RunOne(quietMilliseconds) || Busy())
                    continue;
                if (elapsed > otherThreadsMilliseconds || otherThreadsWork == (otherThreadsWork = ThreadPool.CompletedWorkItemCount))
                    return;
            }
        }

        private bool RunOne(int waitMilliseconds)
        {
            if (!_queue.TryTake(out var work, waitMilliseconds))
                return false;
            try
            {
                work.callback(work.state);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"! {ex.GetType().Name}: {ex.Message}");
                Console.Error.WriteLine(ex);
            }
            return true;
        }
    }

    public class HostPlatformServices : IPlatformServices
    {
        private readonly UiLoop _loop;

        public HostPlatformServices(UiLoop loop) => _loop = loop;

        public bool IsInvokeRequired => _loop.IsInvokeRequired;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _loop.Post(_ => action(), null);

        public Ticker CreateTicker() => new HostTicker();

        public System.Reflection.Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string value) => GetMD5Hash(value);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        // Images by address come from the stand-in server, as the app's own requests do.
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient(new HttpMessagePipelineFactory().Create()))
            {
                var response = await client.GetAsync(uri, cancellationToken);
                return response.IsSuccessStatusCode ? new MemoryStream(await response.Content.ReadAsByteArrayAsync()) : null;
            }
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new HostStorage(Xamarin.Essentials.FileSystem.CacheDirectory);

        public void OpenUriAction(Uri uri) => Console.WriteLine($"(open {uri})");

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _loop.Post(__ =>
            {
                if (!callback())
                    timer.Dispose();
                else
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
            }, null), null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication()
        {
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            TextMetrics.Measure(view, widthConstraint, heightConstraint);
    }

    // The app's own storage (Forms keeps downloaded images there): a folder in the data folder.
    public class HostStorage : IIsolatedStorageFile
    {
        private readonly string _root;

        public HostStorage(string root) => _root = root;

        private string Full(string path) => Path.Combine(_root, path.TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    // No display refresh drives animations here: they complete at once.
    public class HostTicker : Ticker
    {
        public override bool SystemEnabled => false;

        protected override void EnableTimer()
        {
        }

        protected override void DisableTimer()
        {
        }
    }

    public class HostDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(HostPlatform.ScreenWidth * ScalingFactor, HostPlatform.ScreenHeight * ScalingFactor);

        public override Size ScaledScreenSize => new Size(HostPlatform.ScreenWidth, HostPlatform.ScreenHeight);

        public override double ScalingFactor => 2;
    }

    public class HostSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}

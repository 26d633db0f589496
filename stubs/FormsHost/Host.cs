// Stand-in of the phone platform for Xamarin.Forms: platform services, device info, UI thread and dispatcher loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    public static class Host
    {
        static readonly BlockingCollection<(Action action, bool quiet)> queue = new BlockingCollection<(Action, bool)>();
        static Thread ui;
        static long pending, lastActivity;

        public static string AppData { get; private set; }
        public static bool QuitRequested { get; internal set; }

        public static void Init(string appData = null)
        {
            AppData = Path.GetFullPath(appData ?? Environment.GetEnvironmentVariable("APP_DATA") ?? "appdata");
            Directory.CreateDirectory(AppData);
            Environment.SetEnvironmentVariable("APP_DATA", AppData);
            QuitRequested = false;
            if (ui != null)
                return;
            ui = new Thread(Loop) { IsBackground = true, Name = "UI" };
            ui.Start();
            OnUi(() =>
            {
                Device.PlatformServices = new PlatformServices();
                Device.Info = new ScreenInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlags(new List<string>());
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
                DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile());
            });
        }

        public static bool IsUiThread => Thread.CurrentThread == ui;

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            foreach (var (action, quiet) in queue.GetConsumingEnumerable())
            {
                // An exception escaping posted work is reported and the loop goes on with the next
                // item, where on a phone an uncaught exception on the UI thread ends the app.
                try { action(); }
                catch (Exception e) { Report(e); }
                finally
                {
                    if (!quiet)
                        Interlocked.Exchange(ref lastActivity, Environment.TickCount64);
                    Interlocked.Decrement(ref pending);
                }
            }
        }

        // An exception no code caught: one line on the screen's output, the whole of it on standard error.
        internal static void Report(Exception e)
        {
            Console.Error.WriteLine(e);
            Console.Out.WriteLine($"[error] {e.GetType().Name}: {e.Message}");
        }

        internal static void Post(Action action, bool quiet = false)
        {
            Interlocked.Increment(ref pending);
            if (!quiet)
                Interlocked.Exchange(ref lastActivity, Environment.TickCount64);
            queue.Add((action, quiet));
        }

        public static void OnUi(Action a) => OnUi<object>(() => { a(); return null; });

        public static T OnUi<T>(Func<T> f)
        {
            if (IsUiThread)
                return f();
            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = f(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        // Waits until the UI thread has had nothing to do for idleMs (or the deadline passed).
        internal static void WaitIdle(int idleMs, long deadline)
        {
            while (Environment.TickCount64 < deadline)
            {
                if (Interlocked.Read(ref pending) == 0 && Environment.TickCount64 - Interlocked.Read(ref lastActivity) >= idleMs)
                    return;
                Thread.Sleep(20);
            }
        }

        internal static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            // A timer faster than the idle window does not keep the screen from settling.
            bool quiet = interval.TotalMilliseconds < Screen.IdleMs;
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }, quiet), null, interval, Timeout.InfiniteTimeSpan);
        }

        sealed class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Host.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => OnUi(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired => !Host.IsUiThread;
        /// <summary>
        /// The platform always reports Android and the light theme, whatever the machine's own
        /// settings are.
        /// </summary>
        public string RuntimePlatform => Device.Android;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Host.Post(action);
        public Ticker CreateTicker() => new UiTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new StoreFolder(Path.Combine(Host.AppData, "store"));
        /// <summary>
        /// The URI is only printed as an "[open]" line instead of being handed to another app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.Out.WriteLine("[open] " + uri);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => Host.StartTimer(interval, callback);
        /// <summary>
        /// Quitting only raises a flag and prints "[quit]"; Screen.Run stops reading commands once
        /// it sees the flag, while the app's objects stay as they are.
        /// </summary>
        public void QuitApplication()
        {
            Host.QuitRequested = true;
            Console.Out.WriteLine("[quit]");
        }

        /// <summary>
        /// Sizes are fixed points per NamedSize, the same for every element; targetElementType and
        /// useOldSizes are ignored.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: case NamedSize.Body: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        // A rough measure: text at about half its font size per character, controls at their usual phone sizes.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = (view as Label)?.Text ?? (view as Label)?.FormattedText?.ToString() ?? (view as Button)?.Text
                ?? (view as Entry)?.Text ?? (view as Editor)?.Text;
            double font = view is IFontElement f && f.FontSize > 0 ? f.FontSize : 14;
            double w = 40, h = 40;
            if (text != null)
            {
                // For example, a 10-character label at size 14 measures 10 × 14 × 0.55 = 77 wide,
                // so with a width limit of 40 it takes two lines: 40 wide and 2 × 14 × 1.3 = 36.4
                // high.
                w = Math.Max(1, text.Length) * font * 0.55;
                double lines = double.IsInfinity(widthConstraint) || widthConstraint <= 0 ? 1 : Math.Ceiling(w / widthConstraint);
                w = Math.Min(w, double.IsInfinity(widthConstraint) ? w : widthConstraint);
                h = Math.Max(1, lines) * font * 1.3;
            }
            if (view is Button || view is Entry || view is SearchBar || view is Picker || view is DatePicker || view is TimePicker)
            {
                w = Math.Max(w + 16, 64);
                h = Math.Max(h, 44);
            }
            if (view is Editor)
                h = Math.Max(h, 88);
            return new SizeRequest(new Size(w, h), new Size(Math.Min(w, 40), h));
        }
    }

    sealed class UiTicker : Ticker
    {
        Timer timer;

        protected override void EnableTimer()
        {
            // Frames come from a 16 ms timer posted to the UI queue rather than from the display;
            // these posts are not quiet, so a running animation keeps WaitIdle from returning
            // until its deadline.
            timer = new Timer(_ => Host.Post(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    // A phone screen of 360 x 640 points at density 3.
    sealed class ScreenInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var styles = new ResourceDictionary();
            styles[Device.Styles.BodyStyleKey] = new Style(typeof(Label));
            styles[Device.Styles.TitleStyleKey] = new Style(typeof(Label));
            styles[Device.Styles.SubtitleStyleKey] = new Style(typeof(Label));
            styles[Device.Styles.CaptionStyleKey] = new Style(typeof(Label));
            styles[Device.Styles.ListItemTextStyleKey] = new Style(typeof(Label));
            styles[Device.Styles.ListItemDetailTextStyleKey] = new Style(typeof(Label));
            return styles;
        }
    }

    // Application.Properties kept in <AppData>/properties.json, each value with its type name.
    sealed class PropertiesFile : IDeserializer
    {
        static string FilePath => Path.Combine(Host.AppData, "properties.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> result = new Dictionary<string, object>();
            if (File.Exists(FilePath))
            {
                var stored = JsonSerializer.Deserialize<Dictionary<string, KeyValuePair<string, JsonElement>>>(File.ReadAllText(FilePath));
                foreach (var entry in stored)
                {
                    var type = Type.GetType(entry.Value.Key);
                    result[entry.Key] = type == null ? null : entry.Value.Value.Deserialize(type);
                }
            }
            return Task.FromResult(result);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var stored = properties.ToDictionary(p => p.Key, p => new KeyValuePair<string, object>(
                p.Value == null ? "" : p.Value.GetType().FullName + ", " + p.Value.GetType().Assembly.GetName().Name, p.Value));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(stored));
            return Task.CompletedTask;
        }
    }

    sealed class StoreFolder : IIsolatedStorageFile
    {
        readonly string root;

        public StoreFolder(string root)
        {
            this.root = root;
            Directory.CreateDirectory(root);
        }

        string Full(string path) => Path.Combine(root, path);
        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}

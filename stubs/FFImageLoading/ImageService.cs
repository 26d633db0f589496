// Stand-in of FFImageLoading's ImageService: downloads images with HttpClient into a disk cache folder.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Cache;
using FFImageLoading.Config;
using FFImageLoading.Work;

namespace FFImageLoading
{
    public interface IImageService
    {
        Configuration Config { get; }

        void Initialize(Configuration configuration);

        TaskParameter LoadUrl(string url, TimeSpan? cacheDuration = null);

        IImageLoaderTask LoadNow(TaskParameter parameters);

        void CancelWorkFor(IScheduledWork work);

        Task InvalidateDiskCacheAsync();
    }

    public class ImageService : IImageService
    {
        static readonly TimeSpan DefaultCacheDuration = TimeSpan.FromDays(30);
        static readonly Lazy<ImageService> _instance = new Lazy<ImageService>(() => new ImageService());
        Configuration _config;

        public static IImageService Instance => _instance.Value;

        public Configuration Config => _config ?? (_config = new Configuration());

        public void Initialize(Configuration configuration)
        {
            _config = configuration;
        }

        public TaskParameter LoadUrl(string url, TimeSpan? cacheDuration = null)
        {
            return new TaskParameter(url, cacheDuration);
        }

        public IImageLoaderTask LoadNow(TaskParameter parameters)
        {
            var task = new ImageLoaderTask(this, parameters, SynchronizationContext.Current);
            task.Start();
            return task;
        }

        public void CancelWorkFor(IScheduledWork work)
        {
            work?.Cancel();
        }

        public Task InvalidateDiskCacheAsync()
        {
            return Task.Run(() =>
            {
                var folder = Config.DiskCachePath;
                if (!Directory.Exists(folder))
                    return;
                foreach (var file in Directory.GetFiles(folder))
                    File.Delete(file);
                Config.Logger?.Debug("Disk cache cleared.");
            });
        }

        internal string CacheFileFor(string url)
        {
            string name;
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(url));
                name = BitConverter.ToString(hash, 0, 16).Replace("-", "").ToLowerInvariant();
            }
            string ext = Uri.TryCreate(url, UriKind.Absolute, out var uri) ? Path.GetExtension(uri.AbsolutePath) : "";
            if (ext.Length > 5)
                ext = "";
            return Path.Combine(Config.DiskCachePath, name + ext);
        }

        /// <summary>
        /// This stub only downloads the bytes into a disk cache file. It never decodes them and
        /// keeps no memory cache, so CacheType.Memory here means no caching at all. FFImageLoading
        /// decodes the image for display and also keeps a memory cache.
        /// </summary>
        internal async Task<LoadingResult> LoadIntoCacheAsync(TaskParameter p, string file, CancellationToken token)
        {
            bool useDisk = p.CacheType != CacheType.None && p.CacheType != CacheType.Memory;
            var duration = p.CacheDuration ?? DefaultCacheDuration;
            if (useDisk && File.Exists(file) && DateTime.UtcNow - File.GetLastWriteTimeUtc(file) < duration)
            {
                Config.Logger?.Debug("Image from disk cache: " + p.Url);
                return LoadingResult.DiskCache;
            }

            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    Config.Logger?.Debug("Downloading image: " + p.Url);
                    using (var response = await Config.HttpClient.GetAsync(p.Url, token).ConfigureAwait(false))
                    {
                        response.EnsureSuccessStatusCode();
                        var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        var temp = file + "." + Guid.NewGuid().ToString("N") + ".part";
                        File.WriteAllBytes(temp, bytes);
                        if (File.Exists(file))
                            File.Delete(file);
                        File.Move(temp, file);
                    }
                    return LoadingResult.Internet;
                }
                catch (Exception) when (attempt < p.RetryCount && !token.IsCancellationRequested)
                {
                    await Task.Delay(p.RetryDelayInMs, token).ConfigureAwait(false);
                }
            }
        }
    }

    /// <summary>
    /// One running request: loads the image into the disk cache, then calls back on the caller's
    /// synchronization context (the UI thread when started from it). A cancelled request calls back nothing.
    /// </summary>
    class ImageLoaderTask : IImageLoaderTask
    {
        readonly ImageService _service;
        readonly SynchronizationContext _context;
        readonly CancellationTokenSource _cancel = new CancellationTokenSource();

        public ImageLoaderTask(ImageService service, TaskParameter parameters, SynchronizationContext context)
        {
            _service = service;
            Parameters = parameters;
            _context = context;
        }

        public TaskParameter Parameters { get; }

        public bool Completed { get; private set; }

        public void Cancel()
        {
            if (!Completed)
                _cancel.Cancel();
        }

        public void Start()
        {
            Task.Run(RunAsync);
        }

        async Task RunAsync()
        {
            var p = Parameters;
            string file = null;
            LoadingResult result = LoadingResult.Internet;
            Exception error = null;
            try
            {
                file = _service.CacheFileFor(p.Url);
                result = await _service.LoadIntoCacheAsync(p, file, _cancel.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                error = ex;
            }

            Completed = true;
            if (_cancel.IsCancellationRequested)
                return;

            if (error != null)
            {
                _service.Config.Logger?.Error("Image loading failed: " + p.Url, error);
                Post(() => p.OnError?.Invoke(error));
            }
            else
            {
                var info = new ImageInformation() { FilePath = file };
                Post(() => p.OnSuccess?.Invoke(info, result));
            }
            Post(() => p.OnFinish?.Invoke(this));
        }

        void Post(Action action)
        {
            if (_context != null)
                _context.Post(_ => action(), null);
            else
                action();
        }
    }
}

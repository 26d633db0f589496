/*
 * Stand-in of the player's device services: the platform services of the player's console head,
 * registered with the DependencyService by Program.Start: UI-thread check, preferences kept in a
 * JSON file in the app-data folder, device sleep, environment info, the error image, the image
 * service and the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UXDivers.Gorilla;
using Xamarin.Forms;

namespace Player
{
    class UIThreadHelper : IUIThreadHelper
    {
        public bool IsUIThread()
        {
            return FormsHost.Host.IsUiThread;
        }
    }

    /// <summary>
    /// Preferences as a JSON object in one file, written again after each change.
    /// </summary>
    class FileSettings : ISettings
    {
        readonly string _path;
        readonly JObject _values;

        public FileSettings(string path)
        {
            _path = path;
            _values = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
        }

        public T GetValueOrDefault<T>(string key, T defaultValue = default(T))
        {
            lock (_values)
            {
                JToken token;
                return _values.TryGetValue(key, out token) ? token.ToObject<T>() : defaultValue;
            }
        }

        public bool AddOrUpdateValue<T>(string key, T value)
        {
            lock (_values)
            {
                _values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                Save();
                return true;
            }
        }

        public void Remove(string key)
        {
            lock (_values)
            {
                if (_values.Remove(key))
                    Save();
            }
        }

        void Save()
        {
            File.WriteAllText(_path, _values.ToString(Formatting.Indented));
        }
    }

    /// <summary>
    /// A console has no screen lock; the state asked for is kept and logged.
    /// </summary>
    public class DeviceSleep : IDeviceSleep
    {
        public void PreventAutoSleep()
        {
            Logger.LogInfo("[Device] Auto sleep prevented.");
        }

        public void StopPreventingAutoSleep()
        {
            Logger.LogInfo("[Device] Auto sleep allowed.");
        }
    }

    /// <summary>
    /// The platform and screen density the stand-in platform reports, and the image postfix of
    /// each density.
    /// </summary>
    class EnvironmentInfo : IEnvironmentInfo
    {
        public HostPlatform PlatformType
        {
            get { return Device.RuntimePlatform == Device.iOS ? HostPlatform.iOS : HostPlatform.Android; }
        }

        public HostResolution PlatformScreenResolution
        {
            get
            {
                var scale = Device.Info.ScalingFactor;
                if (scale <= 0.75) return HostResolution.Low;
                if (scale <= 1) return HostResolution.Mid;
                if (scale <= 1.5) return HostResolution.High;
                if (scale <= 2) return HostResolution.XHigh;
                if (scale <= 3) return HostResolution.XxHigh;
                return HostResolution.XxxHigh;
            }
        }

        public string PlatformImagePostfix
        {
            get { return GetPlatformImagePostfix(PlatformScreenResolution); }
        }

        public string GetPlatformImagePostfix(HostResolution resolution)
        {
            if (PlatformType == HostPlatform.iOS)
                return resolution <= HostResolution.High ? "@1x" : resolution == HostResolution.XHigh ? "@2x" : "@3x";
            switch (resolution)
            {
                case HostResolution.Low: return "ldpi";
                case HostResolution.Mid: return "mdpi";
                case HostResolution.High: return "hdpi";
                case HostResolution.XHigh: return "xhdpi";
                case HostResolution.XxHigh: return "xxhdpi";
                default: return "xxxhdpi";
            }
        }

        public bool IsSdk
        {
            get { return false; }
        }
    }

    /// <summary>
    /// The fallback image for failed downloads: the player's server-error icon, written once into
    /// the app-data folder.
    /// </summary>
    class ErrorImage : IErrorImage
    {
        readonly string _path;

        public ErrorImage(string appData)
        {
            _path = Path.Combine(appData, "error_image.png");
        }

        public string GetErrorImagePath()
        {
            return _path;
        }

        public async Task<bool> Initialize()
        {
            if (File.Exists(_path))
                return true;
            using (var source = typeof(Coordinator).Assembly.GetManifestResourceStream(ImageHelper.GetIconServerErrorOnListForCurrentResolution()))
            {
                if (source == null)
                    return false;
                using (var target = File.Create(_path))
                    await source.CopyToAsync(target);
            }
            return true;
        }
    }

    class ImageServiceLocator : IImageServiceLocator
    {
        public FFImageLoading.IImageService Service
        {
            get { return FFImageLoading.ImageService.Instance; }
        }
    }

    class ConsoleService : IConsole
    {
        public void WriteLine(string message)
        {
            Console.Out.WriteLine(message);
        }

        public void ErrorWriteLine(string message)
        {
            Console.Error.WriteLine(message);
        }
    }
}

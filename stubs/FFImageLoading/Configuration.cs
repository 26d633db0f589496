// Stand-in of FFImageLoading's Configuration: the settings the image service is initialized with.
using System;
using System.IO;
using System.Net.Http;
using FFImageLoading.Helpers;

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public Configuration()
        {
            HttpClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(30) };
            string appData = Environment.GetEnvironmentVariable("APP_DATA");
            DiskCachePath = Path.Combine(string.IsNullOrEmpty(appData) ? Path.GetTempPath() : appData, "image_cache");
        }

        public bool LoadWithTransparencyChannel { get; set; }

        public IMiniLogger Logger { get; set; }

        public HttpClient HttpClient { get; set; }

        /// <summary>
        /// Folder of the disk cache: image_cache under the app-data folder (env APP_DATA), else under the temp folder.
        /// </summary>
        public string DiskCachePath { get; }
    }
}

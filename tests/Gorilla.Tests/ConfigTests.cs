using System;
using System.Collections.Generic;
using System.IO;
using UXDivers.Gorilla;
using Xamarin.Forms;
using Xunit;

namespace Gorilla.Tests
{
    public class ConfigTests
    {
        // G3: the address tried first is the configured one, else the last connected one remembered.
        [Fact]
        public void MostLikelyServerAddressIsTheGivenOneElseTheRememberedOne()
        {
            FormsHost.Host.Init(Path.Combine(Path.GetTempPath(), "gorilla-config-" + Guid.NewGuid().ToString("N")));
            if (DependencyService.Get<ISettings>() == null)
                DependencyService.RegisterSingleton<ISettings>(new MemorySettings());
            Preferences.SetValue(Config.LastConnectedServerAddressKey, "http://127.0.0.1:9100/");

            var given = new Config(new Uri("http://127.0.0.1:9200/"), false).GetMostLikelyServerAddress();
            var remembered = new Config().GetMostLikelyServerAddress();
            var forgotten = new Config { RememberLastConnectedServerAddress = false }.GetMostLikelyServerAddress();

            Assert.Equal(new Uri("http://127.0.0.1:9200/"), given);
            Assert.Equal(new Uri("http://127.0.0.1:9100/"), remembered);
            Assert.Null(forgotten);
        }

        class MemorySettings : ISettings
        {
            readonly Dictionary<string, object> _values = new Dictionary<string, object>();

            public T GetValueOrDefault<T>(string key, T defaultValue = default(T))
            {
                return _values.TryGetValue(key, out var value) ? (T)value : defaultValue;
            }

            public bool AddOrUpdateValue<T>(string key, T value)
            {
                _values[key] = value;
                return true;
            }

            public void Remove(string key)
            {
                _values.Remove(key);
            }
        }
    }
}

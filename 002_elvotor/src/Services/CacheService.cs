/*
 * Keeps cached objects as JSON in a SQLite file named after the app cache, in the app's local
 * folder. Each entry is found by its key alone and remembers when it was stored (UTC), which
 * CacheRepository compares with the invalidation time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;
using elvotor.AppConstants;
using elvotor.Interfaces;
using Xamarin.Forms;

namespace elvotor.Services
{
    /// <summary>
    /// All types share one table and one key space, so two values of different types stored under
    /// the same key replace each other; TypeName only filters GetAllAsync.
    /// </summary>
    public class CacheService : ICacheService
    {
        readonly SQLiteAsyncConnection _database;

        public CacheService()
        {
            _database = new SQLiteAsyncConnection(DependencyService.Get<IFileHelper>().GetLocalFilePath(CacheConstants.CacheName));
            // Blocks until the table exists, so calls made right after construction can rely on
            // it.
            _database.CreateTableAsync<CacheEntry>().Wait();
        }

        public async Task<DateTimeOffset?> GetCreatedAtAsync<T>(string key, CancellationToken cancellationToken = default)
        {
            var entry = await _database.FindAsync<CacheEntry>(key);
            if (entry == null)
            {
                return null;
            }
            // The ticks came from DateTime.UtcNow, so a zero offset rebuilds the same UTC instant:
            // ticks taken at 10:00 UTC give 10:00 +00:00.
            return new DateTimeOffset(entry.CreatedAtTicks, TimeSpan.Zero);
        }

        public Task SetAsync<T>(string key, T value, CancellationToken cancellationToken = default)
        {
            // InsertOrReplace keys on Key, so storing again under a key overwrites the value and
            // restarts its creation time, which keeps the entry valid longer.
            return _database.InsertOrReplaceAsync(new CacheEntry
            {
                Key = key,
                TypeName = typeof(T).FullName,
                Value = JsonConvert.SerializeObject(value),
                CreatedAtTicks = DateTime.UtcNow.Ticks
            });
        }

        public async Task<T> GetAsync<T>(string key, CancellationToken cancellationToken = default)
        {
            var entry = await _database.FindAsync<CacheEntry>(key);
            if (entry == null)
            {
                // A missing key gives default(T); for a value type this looks the same as a stored
                // default value.
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(entry.Value);
        }

        public async Task<IEnumerable<T>> GetAllAsync<T>(CancellationToken cancellationToken = default)
        {
            var typeName = typeof(T).FullName;
            // Matches the full name of T as it was at store time, so values stored as List<X> are
            // not returned by GetAllAsync<X>.
            var entries = await _database.Table<CacheEntry>().Where(x => x.TypeName == typeName).ToListAsync();
            return entries.Select(x => JsonConvert.DeserializeObject<T>(x.Value)).ToList();
        }

        public async Task<bool> RemoveAsync<T>(string key, CancellationToken cancellationToken = default)
        {
            // True only when a row with that key was deleted; T plays no part in the lookup.
            return await _database.DeleteAsync<CacheEntry>(key) > 0;
        }

        public async Task<bool> ClearAsync(CancellationToken cancellationToken = default)
        {
            await _database.DeleteAllAsync<CacheEntry>();
            return true;
        }

        class CacheEntry
        {
            [PrimaryKey]
            public string Key { get; set; }
            public string TypeName { get; set; }
            public string Value { get; set; }
            public long CreatedAtTicks { get; set; }
        }
    }
}

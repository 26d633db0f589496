/*
 * Cache layer over ICacheService that adds age-based expiry on reads. Every read goes through
 * GetCachedEntityAsync, which returns default(T) for a missing entry. It also deletes entries
 * older than CacheConstants.CacheStaticInvalidationTime minutes, unless the caller asks for no
 * expiry. Update methods write and then read back through that check, and AddCacheEntityAsync
 * appends one item to a cached list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Parse;
using elvotor.AppConstants;
using elvotor.Interfaces;
using Xamarin.Forms;

namespace elvotor.Repositories
{
    public class CacheRepository : ICacheRepository
    {
        private readonly ICacheService _cacheService = DependencyService.Get<ICacheService>();

        public Task<T> GetCacheEntityAsync<T>(string key, bool neverExpire = false)
        {
            return GetCachedEntityAsync<T>(key, neverExpire);
        }

        /// <summary>
        /// Update the value of the cached data after its is committed in the backend, so you dont need to request it again
        /// </summary>
        public async Task<T> UpdateCacheEntityAsync<T>(string key, T entity)
        {
            await SetCachedEntityAsync(key, entity);
            return await GetCachedEntityAsync<T>(key);
        }

        public async Task<IEnumerable<T>> UpdateCacheEntityAsync<T>(string key, IEnumerable<T> entities)
        {
            await SetCachedEntityAsync(key, entities);
            return await GetCachedEntityAsync<IEnumerable<T>>(key);
        }

        public async Task<IEnumerable<T>> AddCacheEntityAsync<T>(string key, T entity)
        {
            // The list is read without expiry, so an old list is still extended; a missing one
            // starts empty.
            var list = (await GetCacheEntityAsync<IEnumerable<T>>(key, true)) ?? new List<T>();
            var enumerable = list.ToList();
            enumerable.Add(entity);
            return await UpdateCacheEntityAsync(key, enumerable);
        }

        public async Task ClearCacheEntitiesAsync()
        {
            await _cacheService.ClearAsync();
        }

        private Task SetCachedEntityAsync<T>(string key, IEnumerable<T> entities)
        {
            return _cacheService.SetAsync(key, entities);
        }

        private Task SetCachedEntityAsync<T>(string key, T entity)
        {
            return _cacheService.SetAsync(key, entity);
        }

        private async Task<T> GetCachedEntityAsync<T>(string key, bool neverExpire = false)
        {
            var createdAt = await _cacheService.GetCreatedAtAsync<T>(key);
            // A missing creation time is treated as a miss, and default(T) is returned.
            if (createdAt == null)
            {
                return default(T);
            }

            if (neverExpire)
            {
                return await _cacheService.GetAsync<T>(key);
            }

            var nowUtc = DateTime.UtcNow;

            // An age up to and including the limit counts as fresh. Past the limit, the entry is
            // removed and default(T) is returned.
            if (nowUtc.Subtract(createdAt.Value.DateTime).TotalMinutes <= CacheConstants.CacheStaticInvalidationTime)
            {
                return await _cacheService.GetAsync<T>(key);
            }

            await _cacheService.RemoveAsync<T>(key);
            return default(T);
        }
    }
}

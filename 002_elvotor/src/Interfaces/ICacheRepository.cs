/*
 * Declares a key-based cache store. UpdateCacheEntityAsync is overloaded for one entity or a
 * collection, and GetCacheEntityAsync's neverExpire flag defaults to false.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace elvotor.Interfaces
{
    public interface ICacheRepository
    {
        Task ClearCacheEntitiesAsync();
        Task<IEnumerable<T>> AddCacheEntityAsync<T>(string key, T entity);
        Task<T> GetCacheEntityAsync<T>(string key, bool neverExpire = false);
        Task<T> UpdateCacheEntityAsync<T>(string key, T entity);
        Task<IEnumerable<T>> UpdateCacheEntityAsync<T>(string key, IEnumerable<T> entities);
    }
}

/*
 * Declares a typed key-value cache that can also report when an entry was created; every operation
 * takes an optional CancellationToken that defaults to none.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace elvotor.Interfaces
{
    public interface ICacheService
    {
        /// <summary>
        /// The result is nullable, so callers must check for null before they use the creation
        /// time.
        /// </summary>
        Task<DateTimeOffset?> GetCreatedAtAsync<T>(string key, CancellationToken cancellationToken = default);
        Task SetAsync<T>(string key, T value, CancellationToken cancellationToken = default);
        Task<T> GetAsync<T>(string key, CancellationToken cancellationToken = default);
        Task<IEnumerable<T>> GetAllAsync<T>(CancellationToken cancellationToken = default);
        Task<bool> RemoveAsync<T>(string key, CancellationToken cancellationToken = default);
        Task<bool> ClearAsync(CancellationToken cancellationToken = default);
    }
}

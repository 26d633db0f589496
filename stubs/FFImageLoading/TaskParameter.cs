// Stand-in of FFImageLoading's TaskParameter: one image request (URL, cache use, retries) and its callbacks.
using System;
using FFImageLoading.Cache;

namespace FFImageLoading.Work
{
    public class TaskParameter
    {
        internal TaskParameter(string url, TimeSpan? cacheDuration)
        {
            Url = url;
            CacheDuration = cacheDuration;
        }

        public string Url { get; }

        public TimeSpan? CacheDuration { get; }

        public CacheType? CacheType { get; private set; }

        public int RetryCount { get; private set; }

        public int RetryDelayInMs { get; private set; }

        internal Action<ImageInformation, LoadingResult> OnSuccess { get; private set; }

        internal Action<Exception> OnError { get; private set; }

        internal Action<IScheduledWork> OnFinish { get; private set; }

        public TaskParameter WithCache(CacheType cacheType)
        {
            CacheType = cacheType;
            return this;
        }

        public TaskParameter WithRetry(int retryCount, int millisecondDelay = 0)
        {
            RetryCount = retryCount;
            RetryDelayInMs = millisecondDelay;
            return this;
        }

        public TaskParameter Success(Action<ImageInformation, LoadingResult> action)
        {
            OnSuccess = action;
            return this;
        }

        public TaskParameter Error(Action<Exception> action)
        {
            OnError = action;
            return this;
        }

        public TaskParameter Finish(Action<IScheduledWork> action)
        {
            OnFinish = action;
            return this;
        }
    }
}

// Stand-in of FFImageLoading.Forms' CachedImage: an Image whose URL source is loaded through the image service's disk cache.
using System;
using System.Collections.Generic;
using FFImageLoading.Cache;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty LoadingPlaceholderProperty = BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));

        public static readonly BindableProperty ErrorPlaceholderProperty = BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage));

        public static readonly BindableProperty TransformationsProperty = BindableProperty.Create(nameof(Transformations), typeof(List<ITransformation>), typeof(CachedImage), defaultValueCreator: b => new List<ITransformation>());

        public static readonly BindableProperty RetryCountProperty = BindableProperty.Create(nameof(RetryCount), typeof(int), typeof(CachedImage), 0);

        public static readonly BindableProperty RetryDelayProperty = BindableProperty.Create(nameof(RetryDelay), typeof(int), typeof(CachedImage), 0);

        public static readonly BindableProperty CacheDurationProperty = BindableProperty.Create(nameof(CacheDuration), typeof(TimeSpan?), typeof(CachedImage));

        IScheduledWork _work;

        /// <summary>
        /// Raised (on the thread that set the source) when the source could not be loaded.
        /// </summary>
        public event EventHandler<CachedImageEvents.ErrorEventArgs> Error;

        public ImageSource LoadingPlaceholder
        {
            get { return (ImageSource)GetValue(LoadingPlaceholderProperty); }
            set { SetValue(LoadingPlaceholderProperty, value); }
        }

        public ImageSource ErrorPlaceholder
        {
            get { return (ImageSource)GetValue(ErrorPlaceholderProperty); }
            set { SetValue(ErrorPlaceholderProperty, value); }
        }

        public List<ITransformation> Transformations
        {
            get { return (List<ITransformation>)GetValue(TransformationsProperty); }
            set { SetValue(TransformationsProperty, value); }
        }

        public int RetryCount
        {
            get { return (int)GetValue(RetryCountProperty); }
            set { SetValue(RetryCountProperty, value); }
        }

        /// <summary>
        /// Milliseconds between retries.
        /// </summary>
        public int RetryDelay
        {
            get { return (int)GetValue(RetryDelayProperty); }
            set { SetValue(RetryDelayProperty, value); }
        }

        /// <summary>
        /// How long a downloaded image stays valid in the disk cache; XAML gives days ("30").
        /// </summary>
        [TypeConverter(typeof(CacheDurationConverter))]
        public TimeSpan? CacheDuration
        {
            get { return (TimeSpan?)GetValue(CacheDurationProperty); }
            set { SetValue(CacheDurationProperty, value); }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == SourceProperty.PropertyName)
                LoadSource();
        }

        void LoadSource()
        {
            _work?.Cancel();
            _work = null;
            // In this stub only a UriImageSource is loaded, and LoadingPlaceholder,
            // ErrorPlaceholder and Transformations are never used, unlike FFImageLoading's
            // CachedImage, which also loads file and stream sources, shows the placeholders while
            // loading and on error, and applies the transformations.
            if (!(Source is UriImageSource uriSource) || uriSource.Uri == null)
                return;

            var request = ImageService.Instance.LoadUrl(uriSource.Uri.AbsoluteUri, CacheDuration)
                .WithCache(CacheType.All)
                .WithRetry(RetryCount, RetryDelay)
                .Error(ex => Error?.Invoke(this, new CachedImageEvents.ErrorEventArgs(ex)));
            _work = ImageService.Instance.LoadNow(request);
        }
    }

    /// <summary>
    /// Reads a cache duration written in XAML: "30" is 30 days, "1:00:00" one hour.
    /// </summary>
    public class CacheDurationConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? (TimeSpan?)null : TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public static class CachedImageEvents
    {
        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(Exception exception)
            {
                Exception = exception;
            }

            public Exception Exception { get; }
        }
    }
}

// Stand-in of FFImageLoading's work types: the loaded image's information, the result kind and the running request.
namespace FFImageLoading.Work
{
    public class ImageInformation
    {
        /// <summary>
        /// The file in the disk cache that holds the loaded image.
        /// </summary>
        public string FilePath { get; set; }
    }

    public enum LoadingResult
    {
        DiskCache,
        Internet
    }

    public interface IScheduledWork
    {
        bool Completed { get; }

        void Cancel();
    }

    public interface IImageLoaderTask : IScheduledWork
    {
        TaskParameter Parameters { get; }
    }

    /// <summary>
    /// Marks a transformation applied to an image after it is loaded.
    /// </summary>
    public interface ITransformation
    {
    }
}

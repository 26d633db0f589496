// Stand-in of FFImageLoading's CacheType: which cache a request may read and fill.
namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        Memory,
        Disk,
        All,
        None
    }
}

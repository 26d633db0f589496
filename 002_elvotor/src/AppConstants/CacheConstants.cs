/*
 * Names the app cache and sets a fixed invalidation time. Also gives the keys under which saved
 * strains, strain notes and strain ratings are cached.
 */
namespace elvotor.AppConstants
{
    public static class CacheConstants
    {
        public const string CacheName = "ElvotorApp.elvotor";
        public const int CacheStaticInvalidationTime = 44640;

        public static string SavedStrainsKey
        {
            get => "SavedStrainsKey";
        }

        public static string StrainNotesKey
        {
            get => "StrainNotesKey";
        }

        public static string StrainRatingsKey
        {
            get => "StrainRatingsKey";
        }
    }
}

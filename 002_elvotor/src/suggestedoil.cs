/*
 * Static holder of four strings shared across the app, with no logic; any code can read or
 * overwrite them.
 */
namespace elvotor
{
    public static class suggestedoil
    {
        public static string RecommendedOilsID { get; set; }
        public static string GuideObjectID { get; set; }
        public static string chosenflavor { get; set; }
        public static string chosenstrain { get; set; }
    }
}

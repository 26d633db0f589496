/*
 * Beginnings of the dashboard carousel titles; DashboardRecommendation picks one at random and
 * appends the name of the condition, symptom, effect or strain type the carousel is about.
 */
namespace elvotor.Enum
{
    public static class ConditionDashboardTitlesList
    {
        public static readonly string[] TitleArray =
        {
            "Strains for ",
            "Best strains for ",
            "Strains that may help with ",
        };
    }

    public static class SymptomDashboardTitlesList
    {
        public static readonly string[] TitleArray =
        {
            "Strains for ",
            "Relief from ",
            "Strains that may ease ",
        };
    }

    public static class EffectsDashboardTitlesList
    {
        public static readonly string[] TitleArray =
        {
            "Feeling ",
            "Strains to feel ",
            "Get ",
        };
    }

    public static class StrainTypeDashboardTitlesList
    {
        public static readonly string[] TitleArray =
        {
            "Popular ",
            "Top picks: ",
            "Try a ",
        };
    }

    /// <summary>
    /// Indica takes its own titles, since "an" comes before it where the others take "a".
    /// </summary>
    public static class StrainTypeDashboardIndicaTitlesList
    {
        public static readonly string[] TitleArray =
        {
            "Popular ",
            "Top picks: ",
            "Try an ",
        };
    }
}

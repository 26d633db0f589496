/*
 * Names handed to the analytics service: the events, the parameter that carries the page, and the
 * pages the events come from. Each event name is also the parameter name of the item it is about.
 */
namespace elvotor.Enum
{
    public static class AnalyticsOptions
    {
        // events
        public const string StrainSelected = "strain_selected";
        public const string StrainOfTheDaySelected = "strain_of_the_day_selected";
        public const string ConditionSelected = "condition_selected";
        public const string SymptomSelected = "symptom_selected";
        public const string NoteSelected = "note_selected";
        public const string SearchBar = "search_bar";
        public const string SymptomSearchBar = "symptom_search_bar";
        public const string Filters = "filters";

        // parameters
        public const string ViewName = "view_name";

        // pages
        public const string DashboardPage = "DashboardPage";
        public const string StrainListPage = "StrainListPage";
        public const string ViewAllStrainsPage = "ViewAllStrainsPage";
        public const string MyStrainsPage = "MyStrainsPage";
        public const string MyNotesPage = "MyNotesPage";
        public const string HealthPage = "HealthPage";
        public const string ConditionListPage = "ConditionListPage";
        public const string ConditionTemplate = "ConditionTemplate";
        public const string SymptomListPage = "SymptomListPage";
        public const string SymptomTemplate = "SymptomTemplate";
        public const string FlavorListPage = "FlavorListPage";
        public const string FlavorStrainPage = "FlavorStrainPage";
        public const string QuickStrainAddPage = "QuickStrainAddPage";
        public const string QuickNoteAddPage = "QuickNoteAddPage";
        public const string ElvoTorAssistantPage = "ElvoTorAssistantPage";
    }
}

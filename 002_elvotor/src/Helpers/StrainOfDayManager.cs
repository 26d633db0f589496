/*
 * Keeps the strain of the day, as JSON, in the platform's user defaults; DashboardRecommendation
 * replaces it once the day it was created has passed.
 */
using Newtonsoft.Json;
using Xamarin.Forms;

namespace elvotor.Helpers
{
    public static class StrainOfDayManager
    {
        public static bool ContainsStrainofDay()
        {
            return DependencyService.Get<IFileHelper>().ContainsUserDefaults();
        }

        public static string GetStrainofDay()
        {
            return DependencyService.Get<IFileHelper>().GetUserDefaults();
        }

        public static void SaveStrainofDay(StrainsModel strain)
        {
            DependencyService.Get<IFileHelper>().SetUserDefaults(JsonConvert.SerializeObject(strain));
        }
    }
}

/*
 * The platform's review prompt: opens the store's rating page.
 */
using System;
using Xamarin.Forms;

namespace elvotor.Linux
{
    public class AppRating : IAppRating
    {
        public void PromptRating()
        {
            Device.OpenUri(new Uri(Constants.StoreRateLink));
        }
    }
}

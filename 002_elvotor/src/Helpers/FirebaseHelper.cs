/*
 * Reads and writes the signed-in user's record in the Firebase Realtime Database under User/{uid}.
 * The uid and the auth token both come from the IFirebaseAuthenticator service.
 */
using System;
using System.Collections.Generic;
using Firebase.Database;
using System.Threading.Tasks;
using Firebase.Database.Query;
using elvotor.Interface;
using Xamarin.Forms;
using elvotor.Model;
using Firebase;

namespace elvotor.Helpers
{
   public class FirebaseHelper
    {
        /// <summary>
        /// Requests made through this client get their auth token from the authenticator's GetToken
        /// via this factory.
        /// </summary>
        FirebaseClient firebase = new FirebaseClient(Constants.FirebaseURL, new FirebaseOptions
        {
            AuthTokenAsyncFactory = async () =>
            {
                return await DependencyService.Get<IFirebaseAuthenticator>().GetToken();
            }
        });
        

        public async Task AddUser(string email)
        {
            string UID = DependencyService.Get<IFirebaseAuthenticator>().GetUID();

            try
            {
                // PutAsync replaces the whole node at User/{uid} with an object holding only the
                // email; exceptions pass through to the caller.
                await firebase.Child("User").Child(UID).PutAsync(new User { Email = email });
            }
            catch (Exception e)
            {
                throw;
            }

        }

        public async Task<string> GetUser()
        {
            var UID = DependencyService.Get<IFirebaseAuthenticator>().GetUID();
            try
            {
                // Returns null when no record exists at that path; other failures propagate.
                var user = await firebase.Child("User").Child(UID).OnceSingleAsync<User>();
                if (user != null)
                    return user.Email;
                else
                    return null;
            }
            catch (Exception e)
            {               
                throw;
            }
        }

        public async Task SaveToken()
        {
            string token = await DependencyService.Get<IFirebaseAuthenticator>().GetFCMToken();
            var UID = DependencyService.Get<IFirebaseAuthenticator>().GetUID();
           var data = new Dictionary<string, string>();
            data.Add ("Token" , token);
        }
        public async Task<string> GetUID()
        {
            // The lookup runs synchronously; the Task wrapper only fits async callers.
            return DependencyService.Get<IFirebaseAuthenticator>().GetUID();
        }
    }
}

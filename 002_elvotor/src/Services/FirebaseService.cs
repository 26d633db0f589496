/*
 * Stores a user's saved strains, strain ratings and strain notes. When the user is signed in they
 * go to a Firebase Realtime Database under "<collection>/<userId>"; when signed out they go to
 * local databases on App, and each list is mirrored into a cache repository. Construction builds
 * the client and blocks until the sign-in state and user id are read, and ReInitializeClient
 * repeats that, so both flags only follow a sign-in change after it runs. Reads serve the cache
 * when signed out, or when offline with a cached value; otherwise they fetch every record and
 * overwrite the cache. Each data method catches all exceptions and returns false, 0 or a fallback
 * list instead.
 */
using System;
using System.Threading.Tasks;
using elvotor.AppConstants;
using Firebase.Database;
using Firebase.Database.Query;
using elvotor.Interfaces;
using Plugin.Connectivity;
using System.Linq;
using System.Collections.Generic;
using elvotor.Interface;
using Xamarin.Forms;

namespace elvotor.Services
{
    public class FirebaseService : IFirebaseService
    {
        
        /// <summary>
        /// Replaced by a new client on every InitClient call.
        /// </summary>
        FirebaseClient _firebaseClient;
        /// <summary>
        /// Set only when InitClient sees a signed-in user; otherwise it keeps its earlier value,
        /// which is null on the first run.
        /// </summary>
        string _userId { get; set; }

        /// <summary>
        /// Chooses, in every data method, between the remote database and the local App databases.
        /// </summary>
        bool _loggedin { get; set; }
        /// <summary>
        /// Resolved once, when the instance is created, and shared by every cache read and write
        /// below.
        /// </summary>
        private readonly ICacheRepository _cacheRepository = DependencyService.Get<ICacheRepository>();

        public FirebaseService()
        {
            InitClient();
        }

        void InitClient()
        {
            // The client asks the token factory for a token, so the token comes from the
            // authenticator rather than being stored in this class.
            _firebaseClient = new FirebaseClient(FirebaseConstants.FirebaseDatabaseLink, new FirebaseOptions()
            {
                AuthTokenAsyncFactory = async () => await DependencyService.Get<IFirebaseAuthenticator>().GetToken()
            });
            // Wait blocks the caller until the sign-in check and UID lookup finish, so _loggedin
            // and _userId are set before any data method runs after construction or
            // ReInitializeClient.
            Task.Run(async () =>
            {
                _loggedin = DependencyService.Get<IFirebaseAuthenticator>().IsSignIn();
                if (_loggedin) {
                    _userId = await App.firebaseHelper.GetUID();
                }
            }).Wait();
        }

        public void ReInitializeClient()
        {
            InitClient();
        }

        #region Saved Strains

        public async Task<List<StrainsModel>> GetSavedStrainsAsync()
        {
            List<StrainsModel> savedStrains = null;
            try
            {
                savedStrains = await _cacheRepository.GetCacheEntityAsync<List<StrainsModel>>(CacheConstants.SavedStrainsKey,!CrossConnectivity.Current.IsConnected);
                // If signed out, this returns the cached list or an empty one. If offline with a
                // cached list, it returns that list. Otherwise it falls through to a remote fetch,
                // and an offline fetch that throws ends in the catch with the same fallback.
                if (!_loggedin || (!CrossConnectivity.Current.IsConnected && savedStrains != null))
                    return savedStrains ?? new List<StrainsModel>();

                // OnceAsync returns every child under the user's node with its generated key; only
                // the objects are kept and the keys are dropped.
                var data = await _firebaseClient.Child("SavedStrains").Child(_userId).OnceAsync<StrainsModel>();
                return await _cacheRepository.UpdateCacheEntityAsync<List<StrainsModel>>(CacheConstants.SavedStrainsKey, data?.Select(x=>x.Object).ToList());

            }
            catch (Exception)
            {
                return savedStrains ?? new List<StrainsModel>();
            }
           
        }

        /// <summary>
        /// Posts each item as a new child without checking for existing ones. The first failure
        /// returns false, and items already posted stay posted.
        /// </summary>
        public async Task<bool> PostSavedStrainsAsync(List<StrainsModel> savedStrains)
        {
            try
            {
                foreach (var item in savedStrains)
                {
                    await _firebaseClient.Child("SavedStrains").Child(_userId).PostAsync(item);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces the whole cached list with the given one, so callers pass the full local list,
        /// not just a change.
        /// </summary>
        public async Task<bool> PostSavedStrainsToLocalCache(List<StrainsModel> savedStrains)
        {
            try
            {
                await _cacheRepository.UpdateCacheEntityAsync<List<StrainsModel>>(
                    CacheConstants.SavedStrainsKey, savedStrains);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// When signed in, this appends without removing an earlier record of the same strain,
        /// unlike the rating and note posts below.
        /// </summary>
        public async Task<bool> PostSavedStrainAsync(StrainsModel savedStrain)
        {
            try
            {
                if (_loggedin) {
                    await _firebaseClient.Child("SavedStrains").Child(_userId).PostAsync(savedStrain);
                    return true;
                }
                else {
                    return await SaveToLocal("SavedStrains", savedStrain);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

     
        /// <summary>
        /// When signed out, this deletes the item locally and re-caches the remaining local list.
        /// When signed in, it removes the first remote record whose name2 matches. If there is no
        /// match, data is null, the Key access throws, and the method returns false.
        /// </summary>
        public async Task<bool> DeleteSavedStrainAsync(StrainsModel strainsModel)
        {
            try
            {
                if (!_loggedin) {
                    await App.Database.DeleteItemAsync(strainsModel);
                    var strains = await App.Database.GetItemsAsync();
                    await PostSavedStrainsToLocalCache(strains);
                    return  true;
                }
                var data = (await _firebaseClient.Child("SavedStrains").Child(_userId).OnceAsync<StrainsModel>()).FirstOrDefault(x => x.Object.name2 == strainsModel.name2);
                await _firebaseClient.Child("SavedStrains").Child(_userId).Child(data.Key).DeleteAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Strain Ratings

        public async Task<List<StrainsModel>> GetStrainRatingsAsync()
        {
            List<StrainsModel> strainRatings = null;
            try
            {
                // Same cache-then-remote flow as GetSavedStrainsAsync, using the ratings key and
                // node.
                strainRatings = await _cacheRepository.GetCacheEntityAsync<List<StrainsModel>>(CacheConstants.StrainRatingsKey,!CrossConnectivity.Current.IsConnected);
                if (!_loggedin || (!CrossConnectivity.Current.IsConnected && strainRatings != null))
                    return strainRatings ?? new List<StrainsModel>();

                var data = await _firebaseClient.Child("StrainRatings").Child(_userId).OnceAsync<StrainsModel>();
                return await _cacheRepository.UpdateCacheEntityAsync<List<StrainsModel>>(CacheConstants.StrainRatingsKey, data?.Select(x => x.Object).ToList());
            }
            catch (Exception)
            {
                return strainRatings ?? new List<StrainsModel>();
            }
        }

        /// <summary>
        /// When signed out, this searches the full ratings list by name2 and returns 0 if there is
        /// none. When signed in, it uses a per-strain cache key formed by appending the name to the
        /// ratings key.
        /// </summary>
        public async Task<double> GetStrainRatingAsync(string name)
        {
            try
            {
                if (!_loggedin)
                {
                    var strainRatings = await GetStrainRatingsAsync();
                    var rating = strainRatings?.FirstOrDefault(x => x.name2 == name);
                    if (rating==null)
                    {
                        return 0;
                    }
                    return  rating?.ratingscore ?? 0;
                }

                var cachedRating = await _cacheRepository.GetCacheEntityAsync<double>(CacheConstants.StrainRatingsKey + name, !CrossConnectivity.Current.IsConnected);
                // A cached 0 counts as absent, so an offline lookup of an unrated strain still
                // tries the network and lands in the catch.
                if (!CrossConnectivity.Current.IsConnected && cachedRating !=0)
                    return cachedRating;

                var data = await _firebaseClient.Child("StrainRatings").Child(_userId).OnceAsync<StrainsModel>();
                // First throws when no record has this name2, so the catch returns 0 and the
                // per-strain cache is left as it was.
                return await _cacheRepository.UpdateCacheEntityAsync<double>(CacheConstants.StrainRatingsKey + name, data != null ? data.Where(x => x.Object.name2 == name).First().Object.ratingscore : 0);

            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Same append-only bulk post as PostSavedStrainsAsync, into the ratings node.
        /// </summary>
        public async Task<bool> PostStrainRatingsAsync(List<StrainsModel> strainsModel)
        {
            try
            {
                foreach (var item in strainsModel)
                {
                    await _firebaseClient.Child("StrainRatings").Child(_userId).PostAsync(item);
                }

                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }

        public async Task<bool> PostStrainRatingsToLocalCache(List<StrainsModel> strainRatings)
        {
            try
            {
                await _cacheRepository.UpdateCacheEntityAsync<List<StrainsModel>>(
                    CacheConstants.StrainRatingsKey, strainRatings);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// When signed in, this gives replace semantics: it deletes the first existing record with
        /// the same name2, then posts the new one. If two records for a name already existed, only
        /// one is removed.
        /// </summary>
        public async Task<bool> PostStrainRatingAsync(StrainsModel strainsModel)
        {
            try
            {
                if (_loggedin) {
                    var data = await _firebaseClient.Child("StrainRatings").Child(_userId).OnceAsync<StrainsModel>();
                    if (data != null && data.Count > 0)
                    {
                        var oldRating = data?.FirstOrDefault(x => x?.Object?.name2 == strainsModel.name2);
                        if (oldRating != null)
                        {
                            await _firebaseClient.Child("StrainRatings").Child(_userId).Child(oldRating.Key).DeleteAsync();
                        }

                    }
                    await _firebaseClient.Child("StrainRatings").Child(_userId).PostAsync(strainsModel) ;
                    return true;
                }
                else {
                    return await SaveToLocal("StrainRatings", strainsModel);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Mirrors DeleteSavedStrainAsync, but uses the ratings store and node.
        /// </summary>
        public async Task<bool> DeleteStrainRatingsAsync(StrainsModel strainModel)
        {
            try
            {
                if (!_loggedin) {
                    await App.StrainRateDB.DeleteRatingAsync(strainModel);
                    var ratings = await App.StrainRateDB.GetRatingsAsync();
                    await PostStrainRatingsToLocalCache(ratings);
                    return true;
                }
                var data = (await _firebaseClient.Child("StrainRatings").Child(_userId).OnceAsync<StrainsModel>()).FirstOrDefault(x => x.Object.name2 == strainModel.name2);
                await _firebaseClient.Child("StrainRatings").Child(_userId).Child(data.Key).DeleteAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region Strain Notes

        /// <summary>
        /// Same cache-then-remote flow as the other list reads, using the notes key and node.
        /// </summary>
        public async Task<List<StrainsModel>> GetStrainNotesAsync()
        {
            List<StrainsModel> strainNotes = null;
            try
            {
                strainNotes = await _cacheRepository.GetCacheEntityAsync<List<StrainsModel>>(CacheConstants.StrainNotesKey,!CrossConnectivity.Current.IsConnected);
                if (!_loggedin || (!CrossConnectivity.Current.IsConnected && strainNotes != null))
                    return strainNotes ?? new List<StrainsModel>();

                var data = await _firebaseClient.Child("StrainNotes").Child(_userId).OnceAsync<StrainsModel>();
                return await _cacheRepository.UpdateCacheEntityAsync<List<StrainsModel>>(CacheConstants.StrainNotesKey, data?.Select(x => x.Object).ToList());
            }
            catch (Exception)
            {
                return strainNotes ?? new List<StrainsModel>();
            }
        }


        /// <summary>
        /// Append-only bulk post into the notes node; a failure part-way leaves earlier notes
        /// posted.
        /// </summary>
        public async Task<bool> PostStrainNotesAsync(List<StrainsModel> strainNotes)
        {
            try
            {
                foreach (var item in strainNotes)
                {
                    await _firebaseClient.Child("StrainNotes").Child(_userId).PostAsync(item);
                }

                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// Overwrites the cached notes list wholesale.
        /// </summary>
        public async Task<bool> PostStrainNotesToLocalCache(List<StrainsModel> strainNotes)
        {
            try
            {
                await _cacheRepository.UpdateCacheEntityAsync<List<StrainsModel>>(
                    CacheConstants.StrainNotesKey, strainNotes);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Notes are matched by Shortname, not name2. When signed in, the first remote note with
        /// the same Shortname is deleted before the new one is posted.
        /// </summary>
        public async Task<bool> PostStrainNoteAsync(StrainsModel strainNote)
        {
            try
            {
                if (_loggedin) {
                    var data = await _firebaseClient.Child("StrainNotes").Child(_userId).OnceAsync<StrainsModel>();
                    if (data != null && data.Count > 0)
                    {
                        var oldNote = data?.FirstOrDefault(x => x?.Object?.Shortname == strainNote.Shortname);
                        if (oldNote != null)
                        {
                            await _firebaseClient.Child("StrainNotes").Child(_userId).Child(oldNote.Key).DeleteAsync();
                        }

                    }
                    await _firebaseClient.Child("StrainNotes").Child(_userId).PostAsync(strainNote);
                    return true;
                }
                else {
                    return await SaveToLocal("StrainNotes", strainNote);

                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Matches by Shortname when signed in. When signed out, it deletes locally and then
        /// re-caches the remaining notes.
        /// </summary>
        public async Task<bool> DeleteStrainNotesAsync(StrainsModel strainModel)
        {
            try
            {
                if (!_loggedin) {
                    await App.NotesDB.DeleteItemAsync(strainModel);
                    var notes = await App.NotesDB.GetItemsAsync();
                    await PostStrainNotesToLocalCache(notes);
                    return true;
                }
                var data = (await _firebaseClient.Child("StrainNotes").Child(_userId).OnceAsync<StrainsModel>()).FirstOrDefault(x => x.Object.Shortname == strainModel.Shortname);
                await _firebaseClient.Child("StrainNotes").Child(_userId).Child(data.Key).DeleteAsync();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// The key chooses the local store. An unmatched key writes nothing and still returns true.
        /// Exceptions from the databases are not caught here; they reach the caller's catch and
        /// become false there.
        /// </summary>
        private async Task<bool>  SaveToLocal(string key, StrainsModel strainsModel) {


            switch (key)
            {
                case "SavedStrains":

                   
                        // Saved strains are saved directly, with no existence check. The full
                        // local list is then re-read so the cache matches the database.
                        await App.Database.SaveItemAsync(strainsModel);
                        var strains = await App.Database.GetItemsAsync();
                        await PostSavedStrainsToLocalCache(strains);
                  

                   
                 
                    break;
                case "StrainRatings":
                 
                        // Ratings are also saved with no existence check before the full ratings
                        // list is re-cached.
                        await App.StrainRateDB.SaveRatingAsync(strainsModel);
                        var ratings = await App.StrainRateDB.GetRatingsAsync();
                        await PostStrainRatingsToLocalCache(ratings);    
                   
                   break;
                case "StrainNotes":
                    // Linear scan by Shortname. For example, if a note "abc" is already stored,
                    // posting "abc" again takes the update path instead of adding a second row.
                    var savedNotes = await App.NotesDB.GetItemsAsync();
                    bool noteExists = false;
                    foreach (var item in savedNotes)
                    {
                        if (item.Shortname == strainsModel.Shortname) {
                            noteExists = true;
                            break;
                        }
                    }
                    if (!noteExists)
                    {
                        await App.NotesDB.SaveItemAsync(strainsModel);
                    }
                    else {
                        await App.NotesDB.UpdateItemAsync(strainsModel);
                    }
                  

                    // Re-read after the save or update so the cache holds every local note, not
                    // just the one just written.
                    var notes = await App.NotesDB.GetItemsAsync();
                    await PostStrainNotesToLocalCache(notes);
                    break;


            }

            // Reached by every key that did not throw, including unrecognised ones.
            return true;
        }
    }
}

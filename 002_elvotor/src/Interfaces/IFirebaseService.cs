/*
 * Declares storage for three collections of StrainsModel items: saved strains, ratings and notes.
 * Each group has a whole-list get, a whole-list post, a post to the local cache, a single-item
 * post and a single-item delete. Ratings also have a lookup of one strain's rating by name,
 * returned as a double. ReInitializeClient stands apart from these groups.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace elvotor.Interfaces
{
    public interface IFirebaseService
    {
        void ReInitializeClient();
        Task<List<StrainsModel>> GetSavedStrainsAsync();
        Task<bool> PostSavedStrainsAsync(List<StrainsModel> savedStrains);
        Task<bool> PostSavedStrainsToLocalCache(List<StrainsModel> savedStrains);
        Task<bool> PostSavedStrainAsync(StrainsModel savedStrain);
        Task<bool> DeleteSavedStrainAsync(StrainsModel strainsModel);

        Task<List<StrainsModel>> GetStrainRatingsAsync();
        Task<double> GetStrainRatingAsync(string name);
        Task<bool> PostStrainRatingsAsync(List<StrainsModel> strainsModel);
        Task<bool> PostStrainRatingsToLocalCache(List<StrainsModel> strainRatings);
        Task<bool> PostStrainRatingAsync(StrainsModel strainsModel);
        Task<bool> DeleteStrainRatingsAsync(StrainsModel strainsModel);


        Task<List<StrainsModel>> GetStrainNotesAsync();
        Task<bool> PostStrainNotesAsync(List<StrainsModel> strainNotes);
        Task<bool> PostStrainNotesToLocalCache(List<StrainsModel> strainNotes);
        Task<bool> PostStrainNoteAsync(StrainsModel strainNote);
        Task<bool> DeleteStrainNotesAsync(StrainsModel strainModel);
    }
}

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
        Task<bool> PostSavedStrainAsync(StrainsModel savedStrains);
        Task<bool> DeleteSavedStrainAsync(StrainsModel strainsModel);

        Task<List<StrainsModel>> GetStrainRatingsAsync();
        Task<double> GetStrainRatingAsync(string name);
        Task<bool> PostStrainRatingsAsync(List<StrainsModel> strainsModel);
        Task<bool> PostStrainRatingsToLocalCache(List<StrainsModel> savedStrains);
        Task<bool> PostStrainRatingAsync(StrainsModel strainsModel);
        Task<bool> DeleteStrainRatingsAsync(StrainsModel strainsModel);


        Task<List<StrainsModel>> GetStrainNotesAsync();
        Task<bool> PostStrainNotesAsync(List<StrainsModel> savedStrains);
        Task<bool> PostStrainNotesToLocalCache(List<StrainsModel> savedStrains);
        Task<bool> PostStrainNoteAsync(StrainsModel savedStrains);
        Task<bool> DeleteStrainNotesAsync(StrainsModel strainModel);
    }
}

/*
 * Gathers the cloud database address and the node names for saved strains, ratings and notes. Also
 * holds the email index field and the strain recommendation function's endpoint.
 */
namespace elvotor.AppConstants
{
    public static class FirebaseConstants
    {
		public static string FirebaseDatabaseLink = "https://YOUR_PROJECT_ID.firebaseio.com/";
        public const string SavedStrainsDatabaseText = "SavedStrains";
        public const string StrainRatingsDatabaseText = "StrainRatings";
        public const string StrainNotesDatabaseText = "StrainNotes";
        public const string EmailIndexText = "Email";
		public static string StrainRecommendationLink = "https://us-central1-YOUR_PROJECT_ID.cloudfunctions.net/StrainRecommendationQuery";
	}
}

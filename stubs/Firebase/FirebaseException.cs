// Stand-in of FirebaseDatabase.net's FirebaseException: a request the database refused.
using System;

namespace Firebase.Database
{
    public class FirebaseException : Exception
    {
        public FirebaseException(string requestUrl, string requestData, string responseData)
            : base($"Exception occured while processing the request.\nUrl: {requestUrl}\nRequest Data: {requestData}\nResponse: {responseData}")
        {
        }
    }
}

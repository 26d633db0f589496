// Stand-in of FirebaseDatabase.net's FirebaseException: a request the database refused.
using System;
using System.Net;

namespace Firebase.Database
{
    public class FirebaseException : Exception
    {
        public FirebaseException(string requestUrl, string requestData, string responseData, HttpStatusCode statusCode)
            : base($"Exception occured while processing the request.\nUrl: {requestUrl}\nRequest Data: {requestData}\nResponse: {responseData}")
        {
            RequestUrl = requestUrl;
            RequestData = requestData;
            ResponseData = responseData;
            StatusCode = statusCode;
        }

        public string RequestUrl { get; }

        public string RequestData { get; }

        public string ResponseData { get; }

        public HttpStatusCode StatusCode { get; }
    }
}

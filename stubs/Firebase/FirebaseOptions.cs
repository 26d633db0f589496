// Stand-in of FirebaseDatabase.net's FirebaseOptions: where the auth token of each request comes from.
using System;
using System.Threading.Tasks;

namespace Firebase.Database
{
    public class FirebaseOptions
    {
        public Func<Task<string>> AuthTokenAsyncFactory { get; set; }
    }
}

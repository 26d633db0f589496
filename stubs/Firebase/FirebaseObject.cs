// Stand-in of FirebaseDatabase.net's FirebaseObject: a child's key and its deserialised value.
namespace Firebase.Database
{
    public class FirebaseObject<T>
    {
        internal FirebaseObject(string key, T obj)
        {
            Key = key;
            Object = obj;
        }

        public string Key { get; }

        public T Object { get; }
    }
}

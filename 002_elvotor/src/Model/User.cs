/*
 * User record stored at User/{uid} by FirebaseHelper, holding only the email.
 */
namespace elvotor.Model
{
    public class User
    {
        public string Email { get; set; }
    }
}

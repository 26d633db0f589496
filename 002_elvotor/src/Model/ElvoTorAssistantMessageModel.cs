/*
 * Holds a user's email, uid and the last message text.
 */
namespace elvotor.Model
{
    public class ElvoTorAssistantMessageModel
    {
        public string Email { get; set; }
        public string LastMessage { get; set; }
        public string UserUID { get; set; }
    }
}

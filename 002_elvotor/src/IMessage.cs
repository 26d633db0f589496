/*
 * Declares a long and a short alert for a message string.
 */
namespace elvotor
{
    public interface IMessage
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}

/*
 * Declares a single call that prompts the user for a rating.
 */
namespace elvotor
{
    public interface IAppRating
    {
        void PromptRating();
    }
}

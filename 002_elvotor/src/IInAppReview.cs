/*
 * Declares a single call that launches a review, returning nothing.
 */
namespace elvotor
{
    public interface IInAppReview
    {
        void LaunchReview();
    }
}

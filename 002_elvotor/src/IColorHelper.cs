/*
 * Declares a single method that takes a color and returns nothing.
 */
namespace elvotor
{
    public interface IColorHelper
    {
        void GetColor(Xamarin.Forms.Color color);
    }
}

/*
 * Lists six animation kinds: fade, two flips, rotation, scale, shake.
 */
namespace elvotor.Behaviors
{
    public enum AnimationType
    {
        Fade,
        FlipHorizontal,
        FlipVertical,
        Rotate,
        Scale,
        Shake
    }
}

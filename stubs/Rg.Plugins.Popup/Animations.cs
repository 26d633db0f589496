// Stand-in of Rg.Plugins.Popup's animations: the settings of a popup's scale-in/scale-out animation.
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Animations
{
    public interface IPopupAnimation
    {
    }

    /// <summary>
    /// Holds settings only; Rg.Plugins.Popup's ScaleAnimation actually scales the popup in and out.
    /// </summary>
    public class ScaleAnimation : IPopupAnimation
    {
        public double ScaleIn { get; set; }

        public double ScaleOut { get; set; }

        public MoveAnimationOptions PositionIn { get; set; }

        public MoveAnimationOptions PositionOut { get; set; }

        public uint DurationIn { get; set; }

        public uint DurationOut { get; set; }

        public Easing EasingIn { get; set; }

        public Easing EasingOut { get; set; }

        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }
}

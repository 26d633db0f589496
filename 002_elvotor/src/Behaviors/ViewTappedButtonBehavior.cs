/*
 * Makes a view answer a tap like a button: it plays the chosen AnimationType on the view.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace elvotor.Behaviors
{
    public class ViewTappedButtonBehavior : Behavior<View>
    {
        public static readonly BindableProperty AnimationTypeProperty = BindableProperty.Create(nameof(AnimationType), typeof(AnimationType), typeof(ViewTappedButtonBehavior), AnimationType.Scale);

        public AnimationType AnimationType
        {
            get { return (AnimationType)GetValue(AnimationTypeProperty); }
            set { SetValue(AnimationTypeProperty, value); }
        }

        View view;
        readonly TapGestureRecognizer tap = new TapGestureRecognizer();

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            view = bindable;
            tap.Tapped += View_Tapped;
            view.GestureRecognizers.Add(tap);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            tap.Tapped -= View_Tapped;
            view.GestureRecognizers.Remove(tap);
            view = null;
            base.OnDetachingFrom(bindable);
        }

        async void View_Tapped(object sender, System.EventArgs e)
        {
            await Animate(view);
        }

        async Task Animate(View target)
        {
            switch (AnimationType)
            {
                case AnimationType.Fade:
                    await target.FadeTo(0.3, 100);
                    await target.FadeTo(1, 100);
                    break;
                case AnimationType.FlipHorizontal:
                    await target.RotateYTo(180, 150);
                    await target.RotateYTo(0, 150);
                    break;
                case AnimationType.FlipVertical:
                    await target.RotateXTo(180, 150);
                    await target.RotateXTo(0, 150);
                    break;
                case AnimationType.Rotate:
                    await target.RelRotateTo(360, 300);
                    break;
                case AnimationType.Scale:
                    await target.ScaleTo(0.8, 100);
                    await target.ScaleTo(1, 100);
                    break;
                case AnimationType.Shake:
                    await target.TranslateTo(-10, 0, 50);
                    await target.TranslateTo(10, 0, 50);
                    await target.TranslateTo(0, 0, 50);
                    break;
            }
        }
    }
}

/*
 * Makes a view answer a tap like a button: with AnimationType Scale, the one the pages choose, it
 * scales the view down and back.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace elvotor.Behaviors
{
    public class ViewTappedButtonBehavior : Behavior<View>
    {
        /// <summary>
        /// Defaults to Scale, so a page that sets nothing still gets the press animation.
        /// </summary>
        public static readonly BindableProperty AnimationTypeProperty = BindableProperty.Create(nameof(AnimationType), typeof(AnimationType), typeof(ViewTappedButtonBehavior), AnimationType.Scale);

        public AnimationType AnimationType
        {
            get { return (AnimationType)GetValue(AnimationTypeProperty); }
            set { SetValue(AnimationTypeProperty, value); }
        }

        /// <summary>
        /// The view this behavior is attached to; it is set in OnAttachedTo and cleared on detach,
        /// after the tap handler is unhooked.
        /// </summary>
        View view;
        /// <summary>
        /// The recognizer is created once per behavior, so the same object that was added can be
        /// removed again on detach.
        /// </summary>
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
            // The handler is unhooked and the recognizer removed before the view is cleared, so
            // the view keeps no recognizer that calls back into a detached behavior.
            tap.Tapped -= View_Tapped;
            view.GestureRecognizers.Remove(tap);
            view = null;
            base.OnDetachingFrom(bindable);
        }

        async void View_Tapped(object sender, System.EventArgs e)
        {
            await Animate(view);
        }

        /// <summary>
        /// Scale is the only case in the switch, so a tap under any other AnimationType has no
        /// visible effect.
        /// </summary>
        async Task Animate(View target)
        {
            switch (AnimationType)
            {
                case AnimationType.Scale:
                    // The two awaited 100 ms steps run one after the other: down to 80% size, then
                    // back to full size, about 200 ms per tap.
                    await target.ScaleTo(0.8, 100);
                    await target.ScaleTo(1, 100);
                    break;
            }
        }
    }
}

/*
 * A row of dots under a carousel, one per item of ItemsSource; the dot at Position shows the
 * selected image, the others the unselected one.
 */
using System.Collections;
using Xamarin.Forms;

namespace elvotor.Controls
{
    public class CarouselIndicators : StackLayout
    {
        /// <summary>
        /// Every property shares the Refresh callback, so changing any one of them rebuilds the
        /// whole row of dots.
        /// </summary>
        public static readonly BindableProperty IndicatorHeightProperty = BindableProperty.Create(nameof(IndicatorHeight), typeof(double), typeof(CarouselIndicators), 10.0, propertyChanged: Refresh);
        public static readonly BindableProperty IndicatorWidthProperty = BindableProperty.Create(nameof(IndicatorWidth), typeof(double), typeof(CarouselIndicators), 10.0, propertyChanged: Refresh);
        public static readonly BindableProperty SelectedIndicatorProperty = BindableProperty.Create(nameof(SelectedIndicator), typeof(string), typeof(CarouselIndicators), string.Empty, propertyChanged: Refresh);
        public static readonly BindableProperty UnselectedIndicatorProperty = BindableProperty.Create(nameof(UnselectedIndicator), typeof(string), typeof(CarouselIndicators), string.Empty, propertyChanged: Refresh);
        /// <summary>
        /// Position is zero-based and not clamped: a value outside 0 to count minus 1 leaves every
        /// dot unselected.
        /// </summary>
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselIndicators), 0, propertyChanged: Refresh);
        /// <summary>
        /// Assigning a new ItemsSource rebuilds the dots. Changes inside the same collection do
        /// not, because Refresh runs only when the property itself changes.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselIndicators), null, propertyChanged: Refresh);

        /// <summary>
        /// Lays the dots out side by side and centres the row in the space it is given.
        /// </summary>
        public CarouselIndicators()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.CenterAndExpand;
        }

        public double IndicatorHeight
        {
            get { return (double)GetValue(IndicatorHeightProperty); }
            set { SetValue(IndicatorHeightProperty, value); }
        }

        public double IndicatorWidth
        {
            get { return (double)GetValue(IndicatorWidthProperty); }
            set { SetValue(IndicatorWidthProperty, value); }
        }

        public string SelectedIndicator
        {
            get { return (string)GetValue(SelectedIndicatorProperty); }
            set { SetValue(SelectedIndicatorProperty, value); }
        }

        public string UnselectedIndicator
        {
            get { return (string)GetValue(UnselectedIndicatorProperty); }
            set { SetValue(UnselectedIndicatorProperty, value); }
        }

        public int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Rebuilds from scratch: it clears the children, then adds one Image per item. For
        /// example, three items with Position 1 give unselected, selected, unselected.
        /// </summary>
        static void Refresh(BindableObject bindable, object oldValue, object newValue)
        {
            var indicators = (CarouselIndicators)bindable;
            indicators.Children.Clear();
            // A null source leaves the row empty instead of failing in the foreach below.
            if (indicators.ItemsSource == null)
            {
                return;
            }

            // Only the number of items matters here. The items themselves are never read, only
            // counted through index.
            int index = 0;
            foreach (var item in indicators.ItemsSource)
            {
                // Each dot gets the same requested size, 10 by 10 unless IndicatorHeight or
                // IndicatorWidth is set.
                indicators.Children.Add(new Image
                {
                    Source = index == indicators.Position ? indicators.SelectedIndicator : indicators.UnselectedIndicator,
                    HeightRequest = indicators.IndicatorHeight,
                    WidthRequest = indicators.IndicatorWidth
                });
                index++;
            }
        }
    }
}

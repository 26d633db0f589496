/*
 * A scroll view that lays out one view per item of ItemsSource, built from ItemTemplate (a view or
 * a ViewCell), and raises ItemSelected with the tapped item as SelectedItem.
 */
using System;
using System.Collections;
using Xamarin.Forms;

namespace elvotor.Controls
{
    public class TLScrollView : ScrollView
    {
        /// <summary>
        /// A change to ItemsSource or ItemTemplate rebuilds the whole content. Changes inside the
        /// collection are not listened to.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(TLScrollView), null, propertyChanged: (b, o, n) => ((TLScrollView)b).Render());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(TLScrollView), null, propertyChanged: (b, o, n) => ((TLScrollView)b).Render());
        /// <summary>
        /// TwoWay, so a tap pushes the item to the bound view model. Setting it from code does not
        /// rebuild or mark any view.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(TLScrollView), null, BindingMode.TwoWay);

        /// <summary>
        /// Raised right after SelectedItem is set and with empty args, so handlers read the item
        /// from SelectedItem.
        /// </summary>
        public event EventHandler ItemSelected;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Each call builds a new StackLayout with one new view per item. The earlier views and
        /// their tap handlers go away with the old content.
        /// </summary>
        void Render()
        {
            // Nothing is shown until both are set, so the order in which they are assigned does
            // not matter.
            if (ItemTemplate == null || ItemsSource == null)
            {
                Content = null;
                return;
            }

            // The stack follows the scroll direction: any orientation other than Vertical,
            // including Both, stacks horizontally.
            var layout = new StackLayout
            {
                Orientation = Orientation == ScrollOrientation.Vertical ? StackOrientation.Vertical : StackOrientation.Horizontal
            };

            foreach (var item in ItemsSource)
            {
                var content = ItemTemplate.CreateContent();
                // A ViewCell template yields its View. Content that is neither a ViewCell nor a
                // View is skipped, and its item gets no entry.
                var view = content is ViewCell cell ? cell.View : content as View;
                if (view == null)
                {
                    continue;
                }

                view.BindingContext = item;
                var tap = new TapGestureRecognizer();
                // The lambda captures this loop's item, so each view reports its own item. Tapping
                // the same item twice raises ItemSelected twice.
                tap.Tapped += (sender, e) =>
                {
                    SelectedItem = item;
                    ItemSelected?.Invoke(this, EventArgs.Empty);
                };
                view.GestureRecognizers.Add(tap);
                layout.Children.Add(view);
            }

            Content = layout;
        }
    }
}

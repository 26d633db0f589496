// Stand-in of Syncfusion's SfCarousel: shows the selected item, built from the item template.
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfCarousel.XForms
{
    public enum ViewMode
    {
        Default,
        Linear
    }

    /// <summary>
    /// Shows only the selected item's view in this stub, unlike Syncfusion's SfCarousel, which lays
    /// out all the items around the selected one.
    /// </summary>
    public class SfCarousel : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfCarousel), null, propertyChanged: (b, o, n) => ((SfCarousel)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfCarousel), null, propertyChanged: (b, o, n) => ((SfCarousel)b).ShowSelected());

        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfCarousel), 0, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfCarousel)b).ShowSelected());

        /// <summary>
        /// ViewMode and the angle, size and offset properties below are stored but never read here,
        /// so they change nothing on screen, unlike Syncfusion's SfCarousel, which arranges its
        /// items by them.
        /// </summary>
        public static readonly BindableProperty ViewModeProperty = BindableProperty.Create(nameof(ViewMode), typeof(ViewMode), typeof(SfCarousel), ViewMode.Default);

        public static readonly BindableProperty RotationAngleProperty = BindableProperty.Create(nameof(RotationAngle), typeof(int), typeof(SfCarousel), 0);

        public static readonly BindableProperty ItemWidthProperty = BindableProperty.Create(nameof(ItemWidth), typeof(int), typeof(SfCarousel), 0);

        public static readonly BindableProperty ItemHeightProperty = BindableProperty.Create(nameof(ItemHeight), typeof(int), typeof(SfCarousel), 0);

        public static readonly BindableProperty OffsetProperty = BindableProperty.Create(nameof(Offset), typeof(int), typeof(SfCarousel), 0);

        public static readonly BindableProperty SelectedItemOffsetProperty = BindableProperty.Create(nameof(SelectedItemOffset), typeof(int), typeof(SfCarousel), 0);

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

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public ViewMode ViewMode
        {
            get { return (ViewMode)GetValue(ViewModeProperty); }
            set { SetValue(ViewModeProperty, value); }
        }

        public int RotationAngle
        {
            get { return (int)GetValue(RotationAngleProperty); }
            set { SetValue(RotationAngleProperty, value); }
        }

        public int ItemWidth
        {
            get { return (int)GetValue(ItemWidthProperty); }
            set { SetValue(ItemWidthProperty, value); }
        }

        public int ItemHeight
        {
            get { return (int)GetValue(ItemHeightProperty); }
            set { SetValue(ItemHeightProperty, value); }
        }

        public int Offset
        {
            get { return (int)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        public int SelectedItemOffset
        {
            get { return (int)GetValue(SelectedItemOffsetProperty); }
            set { SetValue(SelectedItemOffsetProperty, value); }
        }

        void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            if (oldItems is INotifyCollectionChanged oldNotify)
                oldNotify.CollectionChanged -= Items_CollectionChanged;
            if (newItems is INotifyCollectionChanged newNotify)
                newNotify.CollectionChanged += Items_CollectionChanged;
            ShowSelected();
        }

        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ShowSelected();
        }

        /// <summary>
        /// The selected item's view, with the item as its binding context; nothing when the index is out of range.
        /// </summary>
        void ShowSelected()
        {
            var items = ItemsSource?.Cast<object>().ToList();
            int index = SelectedIndex;
            if (items == null || index < 0 || index >= items.Count || ItemTemplate == null)
            {
                Content = null;
                return;
            }

            var item = items[index];
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            var content = template.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View;
            if (view != null)
                view.BindingContext = item;
            Content = view;
        }
    }
}

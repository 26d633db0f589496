// Stand-in of Syncfusion's SfListView: a Xamarin.Forms ListView of the items (grouped through its DataSource) with a load-more area below.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum SelectionMode
    {
        None,
        Single,
        Multiple
    }

    public enum AutoFitMode
    {
        None,
        Height,
        DynamicHeight
    }

    public enum LoadMoreOption
    {
        None,
        Manual,
        Auto,
        AutoOnScroll
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object itemData)
        {
            ItemData = itemData;
        }

        public object ItemData { get; }
    }

    public class LoadMoreIndicator : ActivityIndicator
    {
    }

    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b)._list.ItemTemplate = AsCellTemplate((DataTemplate)n));

        public static readonly BindableProperty GroupHeaderTemplateProperty = BindableProperty.Create(nameof(GroupHeaderTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b)._list.GroupHeaderTemplate = AsCellTemplate((DataTemplate)n));

        public static readonly BindableProperty LoadMoreTemplateProperty = BindableProperty.Create(nameof(LoadMoreTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b).BuildLoadMore());

        public static readonly BindableProperty LoadMoreCommandProperty = BindableProperty.Create(nameof(LoadMoreCommand), typeof(ICommand), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b).UpdateLoadMore());

        public static readonly BindableProperty LoadMoreCommandParameterProperty = BindableProperty.Create(nameof(LoadMoreCommandParameter), typeof(object), typeof(SfListView), null, propertyChanged: (b, o, n) => ((SfListView)b).UpdateLoadMore());

        /// <summary>
        /// Auto and AutoOnScroll act like Manual here: more items load only when the load-more area
        /// is tapped. Syncfusion's list instead runs the load-more command by itself when the end
        /// of the list is reached.
        /// </summary>
        public static readonly BindableProperty LoadMoreOptionProperty = BindableProperty.Create(nameof(LoadMoreOption), typeof(LoadMoreOption), typeof(SfListView), LoadMoreOption.None, propertyChanged: (b, o, n) => ((SfListView)b).UpdateLoadMore());

        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(SfListView), false, propertyChanged: (b, o, n) => ((SfListView)b).UpdateLoadMore());

        /// <summary>
        /// Stored only. The inner list is built with selection turned off, so here a tap never
        /// selects or highlights an item, unlike Syncfusion's SfListView, which selects the tapped
        /// item in its default Single mode.
        /// </summary>
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SfListView), SelectionMode.Single);

        /// <summary>
        /// Stored only. No selected item is ever drawn here, while Syncfusion's list paints its
        /// selected item with this color.
        /// </summary>
        public static readonly BindableProperty SelectionBackgroundColorProperty = BindableProperty.Create(nameof(SelectionBackgroundColor), typeof(Color), typeof(SfListView), Color.Default);

        public static readonly BindableProperty AutoFitModeProperty = BindableProperty.Create(nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.None, propertyChanged: (b, o, n) => ((SfListView)b)._list.HasUnevenRows = (AutoFitMode)n != AutoFitMode.None);

        readonly Xamarin.Forms.ListView _list = new Xamarin.Forms.ListView(ListViewCachingStrategy.RetainElement) { SelectionMode = ListViewSelectionMode.None, VerticalOptions = LayoutOptions.FillAndExpand };
        readonly ContentView _loadMore = new ContentView { IsVisible = false };

        public SfListView()
        {
            DataSource = new Syncfusion.DataSource.DataSource();
            DataSource.GroupingChanged += (s, e) => ShowItems();
            _list.ItemTapped += (s, e) => ItemTapped?.Invoke(this, new ItemTappedEventArgs(e.Item));
            _loadMore.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(LoadMore) });
            BuildLoadMore();
            Content = new StackLayout { Spacing = 0, Children = { _list, _loadMore } };
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public Syncfusion.DataSource.DataSource DataSource { get; }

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

        public DataTemplate GroupHeaderTemplate
        {
            get { return (DataTemplate)GetValue(GroupHeaderTemplateProperty); }
            set { SetValue(GroupHeaderTemplateProperty, value); }
        }

        public DataTemplate LoadMoreTemplate
        {
            get { return (DataTemplate)GetValue(LoadMoreTemplateProperty); }
            set { SetValue(LoadMoreTemplateProperty, value); }
        }

        public ICommand LoadMoreCommand
        {
            get { return (ICommand)GetValue(LoadMoreCommandProperty); }
            set { SetValue(LoadMoreCommandProperty, value); }
        }

        public object LoadMoreCommandParameter
        {
            get { return GetValue(LoadMoreCommandParameterProperty); }
            set { SetValue(LoadMoreCommandParameterProperty, value); }
        }

        public LoadMoreOption LoadMoreOption
        {
            get { return (LoadMoreOption)GetValue(LoadMoreOptionProperty); }
            set { SetValue(LoadMoreOptionProperty, value); }
        }

        /// <summary>
        /// True while more items are being loaded; the load-more area ignores taps meanwhile.
        /// </summary>
        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public SelectionMode SelectionMode
        {
            get { return (SelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        public Color SelectionBackgroundColor
        {
            get { return (Color)GetValue(SelectionBackgroundColorProperty); }
            set { SetValue(SelectionBackgroundColorProperty, value); }
        }

        public AutoFitMode AutoFitMode
        {
            get { return (AutoFitMode)GetValue(AutoFitModeProperty); }
            set { SetValue(AutoFitModeProperty, value); }
        }

        void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            if (oldItems is INotifyCollectionChanged oldNotify)
                oldNotify.CollectionChanged -= Items_CollectionChanged;
            if (newItems is INotifyCollectionChanged newNotify)
                newNotify.CollectionChanged += Items_CollectionChanged;
            // The data source regroups the new items, and its GroupingChanged shows them.
            DataSource.Source = newItems;
        }

        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateLoadMore();
        }

        /// <summary>
        /// The inner list shows the groups while the data source groups, else the items themselves.
        /// </summary>
        void ShowItems()
        {
            _list.IsGroupingEnabled = DataSource.IsGrouped;
            _list.ItemsSource = DataSource.IsGrouped ? DataSource.Groups : ItemsSource;
            UpdateLoadMore();
        }

        void BuildLoadMore()
        {
            var content = LoadMoreTemplate?.CreateContent();
            _loadMore.Content = content as View ?? (content as ViewCell)?.View ?? new Label { Text = "Load More Items" };
        }

        /// <summary>
        /// The load-more area shows at the end of the list while a load-more command can run.
        /// </summary>
        void UpdateLoadMore()
        {
            _loadMore.IsVisible = LoadMoreOption != LoadMoreOption.None && LoadMoreCommand != null
                && (IsBusy || LoadMoreCommand.CanExecute(LoadMoreCommandParameter));
        }

        void LoadMore()
        {
            var command = LoadMoreCommand;
            if (IsBusy || command == null || !command.CanExecute(LoadMoreCommandParameter))
                return;
            command.Execute(LoadMoreCommandParameter);
        }

        static DataTemplate AsCellTemplate(DataTemplate template)
        {
            if (template == null)
                return null;
            return new DataTemplate(() =>
            {
                var content = template.CreateContent();
                return content as Cell ?? new ViewCell { View = (View)content };
            });
        }
    }
}

namespace Syncfusion.ListView.XForms.Helpers
{
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}

// Stand-in of Syncfusion's SfTabView: a row of header buttons, one per tab item, over the selected item's content.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    public enum SelectionIndicatorPosition
    {
        Top,
        Bottom,
        Fill
    }

    public class SelectionIndicatorSettings : BindableObject
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(SelectionIndicatorSettings), Color.Default);

        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(SelectionIndicatorPosition), typeof(SelectionIndicatorSettings), SelectionIndicatorPosition.Bottom);

        public static readonly BindableProperty StrokeThicknessProperty = BindableProperty.Create(nameof(StrokeThickness), typeof(double), typeof(SelectionIndicatorSettings), 0d);

        public Color Color
        {
            get { return (Color)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public SelectionIndicatorPosition Position
        {
            get { return (SelectionIndicatorPosition)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }
    }

    public class SfTabItem : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(SfTabItem), string.Empty);

        public static readonly BindableProperty SelectionColorProperty = BindableProperty.Create(nameof(SelectionColor), typeof(Color), typeof(SfTabItem), Color.Default);

        public static readonly BindableProperty TitleFontSizeProperty = BindableProperty.Create(nameof(TitleFontSize), typeof(double), typeof(SfTabItem), -1d);

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public Color SelectionColor
        {
            get { return (Color)GetValue(SelectionColorProperty); }
            set { SetValue(SelectionColorProperty, value); }
        }

        [TypeConverter(typeof(FontSizeConverter))]
        public double TitleFontSize
        {
            get { return (double)GetValue(TitleFontSizeProperty); }
            set { SetValue(TitleFontSizeProperty, value); }
        }
    }

    [ContentProperty(nameof(Items))]
    public class SfTabView : ContentView
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfTabView), 0, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfTabView)b).ShowSelected());

        public static readonly BindableProperty VisibleHeaderCountProperty = BindableProperty.Create(nameof(VisibleHeaderCount), typeof(double), typeof(SfTabView), -1d);

        public static readonly BindableProperty SelectionIndicatorSettingsProperty = BindableProperty.Create(nameof(SelectionIndicatorSettings), typeof(SelectionIndicatorSettings), typeof(SfTabView), null, defaultValueCreator: b => new SelectionIndicatorSettings());

        readonly StackLayout _headers = new StackLayout { Orientation = StackOrientation.Horizontal };
        readonly StackLayout _pages = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };

        public SfTabView()
        {
            Items.CollectionChanged += Items_CollectionChanged;
            Content = new StackLayout { Children = { _headers, _pages } };
        }

        public ObservableCollection<SfTabItem> Items { get; } = new ObservableCollection<SfTabItem>();

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public double VisibleHeaderCount
        {
            get { return (double)GetValue(VisibleHeaderCountProperty); }
            set { SetValue(VisibleHeaderCountProperty, value); }
        }

        public SelectionIndicatorSettings SelectionIndicatorSettings
        {
            get { return (SelectionIndicatorSettings)GetValue(SelectionIndicatorSettingsProperty); }
            set { SetValue(SelectionIndicatorSettingsProperty, value); }
        }

        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _headers.Children.Clear();
            _pages.Children.Clear();
            for (int i = 0; i < Items.Count; i++)
            {
                int index = i;
                var header = new Button { HorizontalOptions = LayoutOptions.FillAndExpand };
                header.SetBinding(Button.TextProperty, new Binding(nameof(SfTabItem.Title), source: Items[i]));
                header.Clicked += (s, a) => SelectedIndex = index;
                _headers.Children.Add(header);
                _pages.Children.Add(Items[i]);
            }
            ShowSelected();
        }

        /// <summary>
        /// Only the selected item is visible; its header takes the item's selection colour.
        /// </summary>
        void ShowSelected()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                bool selected = i == SelectedIndex;
                Items[i].IsVisible = selected;
                ((Button)_headers.Children[i]).TextColor = selected ? Items[i].SelectionColor : Color.Default;
            }
        }
    }
}

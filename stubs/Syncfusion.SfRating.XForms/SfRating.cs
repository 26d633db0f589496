// Stand-in of Syncfusion's SfRating: the rating shown as a line of stars and, unless read-only, typed into an entry.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Syncfusion.SfRating.XForms
{
    public enum Precision
    {
        Standard,
        Half,
        Exact
    }

    public class SfRatingSettings
    {
        public Color RatedFill { get; set; }

        public Color UnRatedFill { get; set; }

        public Color RatedStroke { get; set; }

        public Color UnRatedStroke { get; set; }

        public double RatedStrokeWidth { get; set; }

        public double UnRatedStrokeWidth { get; set; }
    }

    public class ValueEventArgs : EventArgs
    {
        public ValueEventArgs(double value)
        {
            Value = value;
        }

        public double Value { get; }
    }

    public class SfRating : ContentView
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(SfRating), 0d, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfRating)b).OnValueChanged());

        public static readonly BindableProperty ItemCountProperty = BindableProperty.Create(nameof(ItemCount), typeof(int), typeof(SfRating), 5, propertyChanged: (b, o, n) => ((SfRating)b).ShowValue());

        public static readonly BindableProperty PrecisionProperty = BindableProperty.Create(nameof(Precision), typeof(Precision), typeof(SfRating), Precision.Standard);

        public static readonly BindableProperty ReadOnlyProperty = BindableProperty.Create(nameof(ReadOnly), typeof(bool), typeof(SfRating), false, propertyChanged: (b, o, n) => ((SfRating)b)._entry.IsVisible = !(bool)n);

        /// <summary>
        /// Stored only. The stars are text at the label's font size, so this value does not size
        /// them as it does in Syncfusion's SfRating.
        /// </summary>
        public static readonly BindableProperty ItemSizeProperty = BindableProperty.Create(nameof(ItemSize), typeof(double), typeof(SfRating), 50d);

        /// <summary>
        /// Stored only. No star takes these fill and stroke colors, unlike Syncfusion's rating,
        /// which draws its items with them.
        /// </summary>
        public static readonly BindableProperty RatingSettingsProperty = BindableProperty.Create(nameof(RatingSettings), typeof(SfRatingSettings), typeof(SfRating), null, defaultValueCreator: b => new SfRatingSettings());

        readonly Label _stars = new Label();
        /// <summary>
        /// Here a rating is typed into this entry. Syncfusion's SfRating has no text box and is set
        /// by tapping or dragging over its stars.
        /// </summary>
        readonly Entry _entry = new Entry { Placeholder = "Rating", Keyboard = Keyboard.Numeric };
        bool _typing;

        public SfRating()
        {
            _entry.TextChanged += Entry_TextChanged;
            _entry.Completed += (s, e) => _entry.Text = Value.ToString(CultureInfo.InvariantCulture);
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { _stars, _entry } };
            ShowValue();
        }

        /// <summary>
        /// Raised whenever Value changes, whether typed or set by code.
        /// </summary>
        public event EventHandler<ValueEventArgs> ValueChanged;

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int ItemCount
        {
            get { return (int)GetValue(ItemCountProperty); }
            set { SetValue(ItemCountProperty, value); }
        }

        public Precision Precision
        {
            get { return (Precision)GetValue(PrecisionProperty); }
            set { SetValue(PrecisionProperty, value); }
        }

        public bool ReadOnly
        {
            get { return (bool)GetValue(ReadOnlyProperty); }
            set { SetValue(ReadOnlyProperty, value); }
        }

        public double ItemSize
        {
            get { return (double)GetValue(ItemSizeProperty); }
            set { SetValue(ItemSizeProperty, value); }
        }

        public SfRatingSettings RatingSettings
        {
            get { return (SfRatingSettings)GetValue(RatingSettingsProperty); }
            set { SetValue(RatingSettingsProperty, value); }
        }

        /// <summary>
        /// A typed number is rounded to the precision (whole or half stars) and kept between 0 and ItemCount.
        /// </summary>
        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ReadOnly || !double.TryParse((e.NewTextValue ?? "").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var typed))
                return;
            if (Precision == Precision.Standard)
                typed = Math.Round(typed, MidpointRounding.AwayFromZero);
            else if (Precision == Precision.Half)
                typed = Math.Round(typed * 2, MidpointRounding.AwayFromZero) / 2;
            _typing = true;
            try
            {
                Value = Math.Max(0, Math.Min(ItemCount, typed));
            }
            finally
            {
                _typing = false;
            }
        }

        void OnValueChanged()
        {
            if (!_typing)
                _entry.Text = Value.ToString(CultureInfo.InvariantCulture);
            ShowValue();
            ValueChanged?.Invoke(this, new ValueEventArgs(Value));
        }

        void ShowValue()
        {
            int full = (int)Math.Floor(Value);
            bool half = Value - full >= 0.5;
            int empty = Math.Max(0, ItemCount - full - (half ? 1 : 0));
            _stars.Text = new string('★', full) + (half ? "½" : "") + new string('☆', empty) + " " + Value.ToString(CultureInfo.InvariantCulture) + "/" + ItemCount;
        }
    }
}

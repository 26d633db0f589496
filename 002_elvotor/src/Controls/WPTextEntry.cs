using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace elvotor.Controls
{
    public partial class WPTextEntry : ContentView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(
                nameof(Text),
                typeof(string),
                typeof(WPTextEntry),
                default(string),
                defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty PlaceHolderProperty =
            BindableProperty.Create(
                nameof(Placeholder),
                typeof(string),
                typeof(WPTextEntry),
                default(string),
                defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty IsPasswordProperty =
            BindableProperty.Create(
                nameof(IsPassword),
                typeof(bool),
                typeof(WPTextEntry),
                false,
                defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Gets / sets the Text. Two-way by default.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        public string Placeholder
        {
            get { return (string)GetValue(PlaceHolderProperty); }
            set
            {
                SetValue(PlaceHolderProperty, value);
            }
        }

        public bool IsPassword
        {
            get { return (bool)GetValue(IsPasswordProperty); }
            set
            {
                SetValue(IsPasswordProperty, value);
            }
        }

        public WPTextEntry()
        {
            InitializeComponent();
            TextEntry.SetBinding(Entry.TextProperty, nameof(Text), BindingMode.TwoWay);
            TextEntry.SetBinding(Entry.PlaceholderProperty, nameof(Placeholder), BindingMode.TwoWay);
        }

        public void Entry_Focused(object sender, FocusEventArgs e)
        {
            LineEntry.Color = Color.FromHex(Constants.ColorAccent);
        }

        public void Entry_UnFocused(object sender, FocusEventArgs e)
        {
            LineEntry.Color = Color.Gray;
        }

        public void Eye_Tapped()
        {
            if (TextEntry.IsPassword)
                TextEntry.IsPassword = false;
            else
                TextEntry.IsPassword = true;
        }
    }
}

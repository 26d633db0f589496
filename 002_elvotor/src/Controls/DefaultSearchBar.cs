/*
 * The app's search bar: a SearchBar whose placeholder and text this control carries, raising
 * SearchbarTextChanged as the text changes and SearchPressed when a search is asked for.
 */
using System;
using Xamarin.Forms;

namespace elvotor.Controls
{
    public class DefaultSearchBar : ContentView
    {
        /// <summary>
        /// Placeholder flows one way, into the inner SearchBar. The inner bar's placeholder is
        /// never read back.
        /// </summary>
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(DefaultSearchBar), string.Empty, propertyChanged: (b, o, n) => ((DefaultSearchBar)b).searchBar.Placeholder = (string)n);
        /// <summary>
        /// Setting Text updates the inner bar, and typing sets Text again. Setting a bindable
        /// property to an equal value raises no change, so the round trip stops there.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(DefaultSearchBar), string.Empty, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((DefaultSearchBar)b).searchBar.Text = (string)n);

        public event EventHandler<TextChangedEventArgs> SearchbarTextChanged;
        public event EventHandler<TextChangedEventArgs> SearchPressed;

        readonly SearchBar searchBar;

        public DefaultSearchBar()
        {
            // Every instance gets a white background. The inner bar is the whole content of this
            // view.
            searchBar = new SearchBar { BackgroundColor = Color.White };
            searchBar.TextChanged += (sender, e) =>
            {
                Text = e.NewTextValue;
                SearchbarTextChanged?.Invoke(this, e);
            };
            // A search press carries no text change of its own, so the current Text is sent as
            // both the old and the new value.
            searchBar.SearchButtonPressed += (sender, e) => SearchPressed?.Invoke(this, new TextChangedEventArgs(Text, Text));
            Content = searchBar;
        }

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }
}

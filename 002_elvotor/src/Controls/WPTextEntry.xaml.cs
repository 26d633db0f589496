/*
 * Wraps a borderless entry inside two rounded frames and mirrors three bindable properties onto
 * it. The placeholder and password mode flow one way, from this control into the inner entry. Text
 * flows both ways: property changes are pushed into the entry, and the entry's TextChanged handler
 * writes typed text back into Text. Focus on the inner entry is raised again as TextFieldFocused.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace elvotor.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WPTextEntry : StackLayout
    {
        public static readonly BindableProperty PlaceHolderProperty = BindableProperty.Create(propertyName: nameof(PlaceHolder), returnType: typeof(string), declaringType: typeof(WPTextEntry), defaultValue: string.Empty, defaultBindingMode: BindingMode.OneWay, propertyChanged: HandlePlaceHolderPropertyChanged);
        /// <summary>
        /// Two-way by default, so a bound view model receives what the user types through
        /// EntryText_TextChanged.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(propertyName: nameof(Text), returnType: typeof(string), declaringType: typeof(WPTextEntry), defaultValue: string.Empty, defaultBindingMode: BindingMode.TwoWay, propertyChanged: HandleTextPropertyChanged);
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(propertyName: nameof(IsPassword), returnType: typeof(bool), declaringType: typeof(WPTextEntry), defaultValue: false, defaultBindingMode: BindingMode.OneWay, propertyChanged: IsPasswordPropertyChanged);

        public event EventHandler TextFieldFocused;

        public WPTextEntry()
        {
            InitializeComponent();
        }
        public string PlaceHolder
        {
            get { return (string)GetValue(PlaceHolderProperty); }
            set { SetValue(PlaceHolderProperty, value); }
        }
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); OnPropertyChanged(nameof(TextProperty)); }
        }
        public bool IsPassword
        {
            get { return (bool)GetValue(IsPasswordProperty); }
            set { SetValue(IsPasswordProperty, value); }
        }
        private static void IsPasswordPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as WPTextEntry).TypeAreaEntry.IsPassword = (bool)newValue;
        }
        /// <summary>
        /// Runs only when Text actually changes. When the change came from typing, the entry
        /// already holds this value, so assigning it raises no further TextChanged and the round
        /// trip stops.
        /// </summary>
        private static void HandleTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as WPTextEntry).TypeAreaEntry.Text = (string)newValue;
        }
        private static void HandlePlaceHolderPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as WPTextEntry).TypeAreaEntry.Placeholder = (string)newValue;
        }
        private void EntryText_TextChanged(object sender, TextChangedEventArgs e)
        {
            Text = e.NewTextValue;
        }
        private void EntryText_Focused(object sender, FocusEventArgs e)
        {
            // Passes the inner entry as sender rather than this control, so handlers that cast
            // sender get the BorderlessEntry.
            TextFieldFocused?.Invoke(sender, e);
        }
    }
}

/*
 * A check box with its text beside it, for the strain filters; IsSelected follows the check box
 * and OnCheckedChanged reports each change with this control as sender.
 */
using System;
using Xamarin.Forms;

namespace elvotor.Controls
{
    public class FilterCheckbox : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(FilterCheckbox), string.Empty, propertyChanged: (b, o, n) => ((FilterCheckbox)b).label.Text = (string)n);
        /// <summary>
        /// Setting IsSelected ticks the inner check box, and that raises CheckedChanged. As a
        /// result, OnCheckedChanged fires for changes made from code or bindings as well as for
        /// taps.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(FilterCheckbox), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((FilterCheckbox)b).checkBox.IsChecked = (bool)n);

        public event EventHandler<CheckedChangedEventArgs> OnCheckedChanged;

        readonly CheckBox checkBox;
        readonly Label label;

        public FilterCheckbox()
        {
            // The check box is tinted with the accent colour parsed from the hex string in
            // Constants.ColorAccent.
            checkBox = new CheckBox { Color = Color.FromHex(Constants.ColorAccent) };
            label = new Label { TextColor = Color.Black, FontSize = 16, VerticalTextAlignment = TextAlignment.Center };
            checkBox.CheckedChanged += (sender, e) =>
            {
                // Copying the value back keeps IsSelected and any TwoWay binding in step with a
                // tap. The equal value set in turn on the check box raises nothing, so there is no
                // loop.
                IsSelected = e.Value;
                // The sender is this control and not the inner CheckBox, so handlers can read Text
                // and IsSelected from it.
                OnCheckedChanged?.Invoke(this, e);
            };
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { checkBox, label } };
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
    }
}

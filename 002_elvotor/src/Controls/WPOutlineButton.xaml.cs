/*
 * Shows an icon and a label as one bordered button driven by two bindable properties. Whether
 * Source or Text is set in code, XAML or a binding, the value is stored in the bindable-property
 * system, and a static change callback then copies it onto the Image or Label created by
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace elvotor.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WPOutlineButton : Grid
    {
        /// <summary>
        /// Registered as "Source" to match its wrapper. By default it binds one way.
        /// </summary>
        public static readonly BindableProperty ButtonIconProperty =
            BindableProperty.Create(propertyName: "Source",
                                    returnType: typeof(ImageSource),
                                    declaringType: typeof(WPOutlineButton),
                                    defaultValue: default(ImageSource),
                                    defaultBindingMode: BindingMode.OneWay,
                                    propertyChanged: HandleButtonIconPropertyChanged);

        /// <summary>
        /// Binds two way by default. The empty default means a new button shows no label text.
        /// </summary>
        public static readonly BindableProperty ButtonTextProperty =
            BindableProperty.Create(propertyName: "Text",
                                    returnType: typeof(string),
                                    declaringType: typeof(WPOutlineButton),
                                    defaultValue: string.Empty,
                                    defaultBindingMode: BindingMode.TwoWay,
                                    propertyChanged: HandleTextPropertyChanged);

        public WPOutlineButton()
        {
            // Creates ButtonLabel and ButtonIcon, which both change callbacks write to.
            InitializeComponent();
        }

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(ButtonIconProperty); }
            set { SetValue(ButtonIconProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set
            {
                SetValue(ButtonTextProperty, value);
                OnPropertyChanged("ButtonTextProperty");
            }
        }

        /// <summary>
        /// Bindings set the value through SetValue and skip the Text setter, so this callback keeps
        /// the label in step.
        /// </summary>
        private static void HandleTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as WPOutlineButton).ButtonLabel.Text = (string)newValue;
        }

        private static void HandleButtonIconPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as WPOutlineButton).ButtonIcon.Source = (ImageSource)newValue;
        }
    }
}

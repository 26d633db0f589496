/*
 * Shows one strain as a reusable Xamarin.Forms view: setting Title writes the text straight into
 * the titleText element, and setting ItemSource makes the given StrainsModel the view's
 * BindingContext so its XAML bindings read from that model. Both go through bindable-property
 * change callbacks, so they run whether the value comes from code or from a binding.
 */
using Xamarin.Forms;

namespace elvotor.ViewModel
{    
    public partial class SingleStrainViewCell : ContentView
    {
        public SingleStrainViewCell()
        {
            InitializeComponent();
        }

        public static readonly BindableProperty TitleProperty =
          BindableProperty.Create("Title", typeof(string), typeof(SingleStrainViewCell), string.Empty, BindingMode.TwoWay, null,
                                  TitleTextPropertyChanged);

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set
            {
                SetValue(TitleProperty, value);
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Runs when the stored value changes; a null title reaches Text as null.
        /// </summary>
        private static void TitleTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {           
            (bindable as SingleStrainViewCell).titleText.Text = (string)newValue;
        }

        public static readonly BindableProperty DataProperty =
           BindableProperty.Create("ItemSource", typeof(StrainsModel), typeof(SingleStrainViewCell), null, BindingMode.TwoWay, null,
                                   DataPropertyChanged);

        public StrainsModel ItemSource
        {
            get
            {
                return (StrainsModel)GetValue(DataProperty);
            }
            set
            {
                SetValue(DataProperty, value);
                OnPropertyChanged("ItemSource");
            }
        }
    
        /// <summary>
        /// Replaces the view's whole BindingContext, so inner bindings resolve against the new
        /// model, and a null model clears them.
        /// </summary>
        private static void DataPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as SingleStrainViewCell).BindingContext = (StrainsModel)newValue;
        }

    }
}

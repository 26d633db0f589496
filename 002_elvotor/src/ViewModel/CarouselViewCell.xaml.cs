using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace elvotor.ViewModel
{
    /// <summary>   
    /// This control represents a view that holds
    /// a title and a horizontal scroll view with all of its items.
    /// </summary>
    /// <seealso cref="elvotor.Controls.TLScrollView" />
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarouselViewCell : ContentView
    {
        /// <summary>
        /// Event for when a item in the view is tapped.
        /// </summary>
        public event EventHandler OnCarouselItemTapped;

        /// <summary>
        /// The body title text
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(CarouselViewCell), string.Empty, BindingMode.OneWay, null, TitleTextPropertyChanged);

        /// <summary>
        /// Gets or sets the body title text.
        /// </summary>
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
        /// Gets invoked when the body title property changes.
        /// </summary>
        /// <param name="bindable">The bindable object.</param>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        private static void TitleTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as CarouselViewCell).titleText.Text = (string)newValue;
        }

        /// <summary>
        /// List of items to display on the view of the carousel as type
        /// object.
        /// </summary>
        public static readonly BindableProperty DataProperty = BindableProperty.Create(nameof(ItemSource), typeof(IEnumerable<object>), typeof(CarouselViewCell), null, BindingMode.OneWay, null, DataPropertyChanged);

        /// <summary>
        /// Gets or sets items to display on the view of the carousel.
        /// </summary>
        public IEnumerable<object> ItemSource
        {
            get { return (IEnumerable<object>)GetValue(DataProperty); }
            set
            {
                SetValue(DataProperty, value);
                OnPropertyChanged("ItemSource");
            }
        }

        /// <summary>
        /// Gets invoked when list of items property changes.
        /// </summary>
        /// <param name="bindable">The bindable object.</param>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        private static void DataPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as CarouselViewCell).carousel.ItemsSource = (IEnumerable<object>)newValue;
        }

        /// <summary>
        /// Invokes the item tapped event for the selected item
        /// of the carousel.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void carousel_ItemSelected(object sender, EventArgs e)
        {
            OnCarouselItemTapped?.Invoke(sender, e);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CarouselViewCell"/> class.
        /// </summary>
        public CarouselViewCell()
        {
            InitializeComponent();
        }
    }
}

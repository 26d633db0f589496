/*
 * Shows one StrainsModel image in a popup with a close button: the image comes from the binding
 * context, is resized to fill the popup above the button whenever size is allocated, and tapping
 * the button pops the popup from the popup navigation stack.
 */
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Animations;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace elvotor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
 
    public partial class ImagePreviewPopupPage : PopupPage
    {
        public ImagePreviewPopupPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            closebutton.GestureRecognizers.Add(new TapGestureRecognizer()
            { Command = new Command(() => {
                    OnCloseTapped();
                })
            });

        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var data = BindingContext as StrainsModel;

            previewimage.Source = data.image;

        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            previewimage.WidthRequest = width;
            // Leaves room for the close button below the image, e.g. height 800 and button 50
            // gives 750.
            previewimage.HeightRequest = height - closebutton.Height;
        }


        async void OnCloseTapped()
        {

            await PopupNavigation.Instance.PopAsync();

        }

    }
}

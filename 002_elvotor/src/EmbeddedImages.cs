/*
 * Builds a page in code that stacks a bold caption, an image loaded from an embedded assembly
 * resource, and a label naming that resource, with 20 units of top padding.
 */
using Xamarin.Forms;

namespace elvotor
{
	public class EmbeddedImages : ContentPage
	{
        public EmbeddedImages ()
		{
            // AspectFit scales the picture to fit its bounds without cropping; FromResource needs
            // the exact manifest resource name, so renaming the file or its folder breaks the
            // lookup.
            var embeddedImage = new Image
            {
                Aspect = Aspect.AspectFit,
                Source = ImageSource.FromResource("essentialoilsapp.Images.Homepage.guide.png")
        };

			var stackLayout = new StackLayout {
				Children = {
                    new Label {
						Text = "ImageSource.FromResource",
						FontSize = Device.GetNamedSize (NamedSize.Medium, typeof (Label)),
						FontAttributes = FontAttributes.Bold
					},
                    embeddedImage,
					new Label {
						Text = "essentialoilsapp.Images.Homepage.guide.png embedded resource",
					},
				},
				Padding = new Thickness (0, 20, 0, 0),
				VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

			Content = stackLayout;
		}
	}
}

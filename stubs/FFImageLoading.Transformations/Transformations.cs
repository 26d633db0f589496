// Stand-in of FFImageLoading's transformations: the settings of a circle crop and of a colour tint.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation
    {
    }

    public class TintTransformation : ITransformation
    {
        /// <summary>
        /// The tint colour as #RRGGBB or #AARRGGBB.
        /// </summary>
        public string HexColor { get; set; }

        /// <summary>
        /// True: every visible pixel takes the tint colour; false: the colour is blended in.
        /// </summary>
        public bool EnableSolidColor { get; set; }
    }
}

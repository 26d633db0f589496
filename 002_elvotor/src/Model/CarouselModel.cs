/*
 * Carousel item holding an image string and a description, both set by the constructor. Its
 * properties only wrap backing fields.
 */
namespace elvotor.Model
{
    public class CarouselModel
    {
        private string _image;
        public string Image
        {
            get { return _image; }
            set { _image = value; }
        }

        private string _description;
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public CarouselModel(string imagestr,string description)
        {
            Image = imagestr;
            Description = description;
        }
    } 
}

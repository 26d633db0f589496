/*
 * Extends FFImageLoading's cached image with a bindable tint color that recolors the loaded
 * picture. Changing TintColor runs UpdateColor, which builds a single tint transformation from the
 * new color's hex value. That transformation then replaces the image's whole transformation list.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace elvotor.Bindings
{
    public class TintedCachedImage : CachedImage
    {
        //Propiedad que almacena el color
        public static Xamarin.Forms.BindableProperty TintColorProperty = BindableProperty.Create(
            "TintColor",
            typeof(Xamarin.Forms.Color),
            typeof(TintedCachedImage),
            Xamarin.Forms.Color.Transparent,
            BindingMode.OneWay,
            propertyChanged: UpdateColor
        );

        //Propiedad para devolver el color
        public Xamarin.Forms.Color TintColor
        {
            get
            {
                return (Xamarin.Forms.Color)GetValue(TintColorProperty);
            }
            // The default is Transparent, and the change callback runs only when a different color
            // is set, so an image that never gets a tint keeps its own transformations.
            set
            {
                SetValue(TintColorProperty, value);
            }
        }

        //Método llamado cuando cambia el valor de la propiedad TintColor
        private static void UpdateColor(BindableObject bindable, object oldColor, object newColor)
        {
            //variable que almacenará el color que ha cambiado
            Color StartColor = (Xamarin.Forms.Color)oldColor;
            //variable almacenará el nuevo color
            Color FinalColor = (Xamarin.Forms.Color)newColor;

            //Comprbar que se ha cambiado el color
            if (!StartColor.Equals(FinalColor))
            {
                //convierte el objeto en un CachedImage
                TintedCachedImage TintedImage = (TintedCachedImage)bindable;
                /*
                 * Establecer un nuevo color a las transformaciones del CachedImage
                 * para poder modificar el color de la imagen
                */
                //transformaciones
                List<ITransformation> CustomTransformations = new List<ITransformation>
                {
                    //Se utiliza la librería FFImageLoader que añade el tinte a la imagen que hayáis
                    //colocado en la propiedad Source de la clase CachedImage que tiene por defecto XF
                    new TintTransformation()
                    {
                        // Color.ToHex yields a #AARRGGBB string, so the color's alpha is carried
                        // into the tint as well.
                        HexColor = FinalColor.ToHex(),
                        EnableSolidColor = true
                    }
                };

                // Assigning a new list throws away any transformations set earlier, so the tint
                // becomes the only one. Setting the color back to Transparent does not clear the
                // list; it applies a tint with that transparent value.
                TintedImage.Transformations = CustomTransformations;
            }
        }
    }
}

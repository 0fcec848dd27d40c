/*
 * Adds bindable settings to a toggle button: three image sources, an image width and height, and a
 * stretch mode. The class reads none of them itself; each wrapper only gets or sets its registered
 * value, so any effect comes from whatever binds to these properties.
 */
using GarroTra.Resources;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace GarroTra.CustomControl
{
    public class ImageToggleButton : ToggleButton
    {
        // image source dependency property
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register("Image", typeof(ImageSource), typeof(ImageToggleButton), new PropertyMetadata(null));

        public ImageSource Image
        {
            get => (ImageSource)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        /// <summary>
        /// All three image properties default to null, so an unset one holds no image.
        /// </summary>
        public static readonly DependencyProperty ImageMouseOverProperty =
          DependencyProperty.Register("ImageMouseOver", typeof(ImageSource), typeof(ImageToggleButton), new PropertyMetadata(null));

        public ImageSource ImageMouseOver
        {
            get => (ImageSource)GetValue(ImageMouseOverProperty);
            set => SetValue(ImageMouseOverProperty, value);
        }

        public static readonly DependencyProperty ImagePressedProperty =
            DependencyProperty.Register("ImagePressed", typeof(ImageSource), typeof(ImageToggleButton), new PropertyMetadata(null));

        public ImageSource ImagePressed
        {
            get => (ImageSource)GetValue(ImagePressedProperty);
            set => SetValue(ImagePressedProperty, value);
        }

        /// <summary>
        /// The default must be the double 0.0, not the int 0, because WPF rejects a default whose
        /// type differs from the registered type, and registration would throw when the class is
        /// first initialised.
        /// </summary>
        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register("ImageHeight", typeof(double), typeof(ImageToggleButton), new PropertyMetadata(0.0));

        public double ImageHeight
        {
            get => (double)GetValue(ImageHeightProperty);
            set => SetValue(ImageHeightProperty, value);
        }

        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register("ImageWidth", typeof(double), typeof(ImageToggleButton), new PropertyMetadata(0.0));

        public double ImageWidth
        {
            get => (double)GetValue(ImageWidthProperty);
            set => SetValue(ImageWidthProperty, value);

        }

        /// <summary>
        /// Stretch.None is the default, so wherever this value is applied to an image, the image
        /// keeps its natural size instead of being scaled to fit.
        /// </summary>
        public static readonly DependencyProperty ImageStretchProperty =
            DependencyProperty.Register("ImageStretch", typeof(Stretch), typeof(ImageToggleButton), new PropertyMetadata(Stretch.None));
        public Stretch ImageStretch
        {
            get => (Stretch)GetValue(ImageStretchProperty);
            set => SetValue(ImageStretchProperty, value);
        }
    }
}

/*
 * Shows an image file read from a fixed path and sets a rotation angle from a single byte of its
 * raw data. It also offers a helper that converts a System.Drawing image into a WPF ImageSource.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using System.Windows.Interop;

namespace GarroTra.View
{
    /// <summary>
    /// Interaction logic for TestWindow.xaml
    /// </summary>
    public partial class TestWindow : Window
    {
        public TestWindow()
        {
            InitializeComponent();
            byte[] data = File.ReadAllBytes(@"G:\ios-Debug\1.jpg");
            BitmapFrame bmp = BitmapDecoder.Create(new MemoryStream(data), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0];
            if (bmp != null)
            {
                img.Source = bmp;
            }
            // The byte at index 49 of the raw file selects the angle: 1 gives 0 degrees, 8 gives
            // -90, and any other value leaves the angle unchanged.
            var orientation = data[49];
            if (orientation == 1)
            {
                rotateTransform.Angle = 0;
            }
            else if (orientation == 8)
            {
                rotateTransform.Angle = -90;
            }
        }

        /// <summary>
        /// Writes the image into a memory stream in the given format, rewinds the stream and
        /// decodes it as a BitmapImage.
        /// </summary>
        public static ImageSource ToImageSource(System.Drawing.Image image, ImageFormat imageFormat)
        {
            BitmapImage bitmap = new BitmapImage();

            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, imageFormat);
                stream.Seek(0, SeekOrigin.Begin);

                bitmap.BeginInit();
                bitmap.StreamSource = stream;
                // OnLoad makes the bitmap read the whole stream during EndInit, so the stream can
                // be disposed when the using block ends.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
            }

            return bitmap;
        }
    }
}

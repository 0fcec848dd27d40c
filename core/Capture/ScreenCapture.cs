/*
 * Grabs the primary screen, sized from the system metrics, into a bitmap and encodes it as a JPEG
 * at the chosen quality, returning the bytes; MirrorService uses Size and Jpeg as its default
 * screen-size and frame sources.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace CalraRio.Core.Capture.Core
{
    /// <summary>The primary screen as JPEG (Windows only).</summary>
    internal static class ScreenCapture
    {
        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int index);

        /// <summary>The primary screen's size in pixels.</summary>
        public static (int Width, int Height) Size() => (GetSystemMetrics(0), GetSystemMetrics(1));

        /// <summary>
        /// Captures the screen again on each call, so a size change between calls is picked up; the
        /// bitmap, stream and encoder parameters are disposed once the bytes are copied out.
        /// </summary>
        public static byte[] Jpeg(MirrorQuality quality)
        {
#pragma warning disable CA1416 // the program runs on Windows; tests supply their own frames
            var (width, height) = Size();
            using (var bitmap = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            using (var parameters = new EncoderParameters(1))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    // Copies from screen point (0,0) to bitmap point (0,0), over the bitmap's full
                    // size.
                    graphics.CopyFromScreen(0, 0, 0, 0, bitmap.Size);
                }
                // The quality is 50, 70 or 90, from MirrorQuality.Value; the encoder takes it as a
                // long.
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality.Value());
                // Picks the installed JPEG codec by its format id; First throws if no such codec
                // is installed.
                bitmap.Save(stream, ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid), parameters);
                return stream.ToArray();
            }
#pragma warning restore CA1416
        }
    }
}

/*
 * Loads an image file fully into memory and copies it to the clipboard.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace GarroTra.Utilities
{
    public static class ClipboardHelper
    {
        /// <summary>Puts the image in the file on the clipboard.</summary>
        public static void SetImage(string path)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(path, UriKind.Absolute);
            // OnLoad decodes the whole image during EndInit and releases the file, so the file can
            // be changed afterwards; a relative path throws at the Uri constructor.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            Clipboard.SetImage(image);
        }
    }
}

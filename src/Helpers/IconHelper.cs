/*
 * Turns a file's shell-associated icon into a WPF ImageSource by way of its icon handle, scaled to
 * a square of the requested size.
 */
using System.Drawing;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TordaVan.Helpers
{
    public static class IconHelper
    {
        /// <summary>
        /// The file's associated icon, 32x32 when large, else 16x16.
        /// </summary>
        public static ImageSource GetExeIcon(string path, bool large)
        {
            int size = large ? 32 : 16;
            // The using disposes the Icon once CreateBitmapSourceFromHIcon has built the bitmap
            // from its handle.
            using (Icon icon = Icon.ExtractAssociatedIcon(path))
            {
                return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(size, size));
            }
        }
    }
}

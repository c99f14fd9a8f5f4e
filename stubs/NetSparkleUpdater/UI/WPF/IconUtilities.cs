// Replacement for the unserved NetSparkleUpdater.UI.WPF library: turns a Windows icon into a WPF image.
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace NetSparkleUpdater.UI.WPF
{
    public static class IconUtilities
    {
        public static ImageSource ToImageSource(Icon icon)
        {
            if (icon == null)
            {
                return null;
            }

            var source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            source.Freeze();
            return source;
        }
    }
}

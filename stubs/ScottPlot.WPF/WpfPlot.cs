// Compile-time stand-in for ScottPlot.WPF (see ScottPlot.WPF.csproj): a control that holds a
// ScottPlot Plot and shows it as an image, redrawn at the control's size on Refresh.
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ScottPlot.WPF
{
    public class WpfPlot : ContentControl
    {
        private readonly System.Windows.Controls.Image image = new System.Windows.Controls.Image();

        public WpfPlot()
        {
            Content = image;
            SizeChanged += (s, e) => Refresh();
        }

        public Plot Plot { get; } = new Plot();

        public void Refresh()
        {
            int width = (int)ActualWidth, height = (int)ActualHeight;
            if (width <= 0 || height <= 0)
                return;

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = new MemoryStream(Plot.GetImageBytes(width, height, ImageFormat.Png));
            bitmap.EndInit();
            image.Source = bitmap;
        }
    }
}

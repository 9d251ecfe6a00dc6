// Stand-in for the LiveChartsCore.SkiaSharpView.WPF package (not served here): CartesianChart, draws through SKCartesianChart and shows the image.
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView.SKCharts;
using SkiaSharp;

namespace LiveChartsCore.SkiaSharpView.WPF
{
    /// <summary>
    /// A cartesian chart without its own renderer: on every size or property change it hands
    /// Series, XAxes, YAxes and Sections to an in-memory <see cref="SKCartesianChart"/> of the
    /// control's size and shows the PNG that it draws in an <see cref="Image"/>.
    /// </summary>
    public class CartesianChart : UserControl
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            nameof(Series), typeof(IEnumerable<ISeries>), typeof(CartesianChart), new PropertyMetadata(null, OnChartChanged));

        public static readonly DependencyProperty XAxesProperty = DependencyProperty.Register(
            nameof(XAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart), new PropertyMetadata(null, OnChartChanged));

        public static readonly DependencyProperty YAxesProperty = DependencyProperty.Register(
            nameof(YAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart), new PropertyMetadata(null, OnChartChanged));

        public static readonly DependencyProperty SectionsProperty = DependencyProperty.Register(
            nameof(Sections), typeof(IEnumerable<CoreSection>), typeof(CartesianChart), new PropertyMetadata(null, OnChartChanged));

        private readonly SKCartesianChart _chart = new SKCartesianChart();
        private readonly Image _image = new Image();

        public CartesianChart()
        {
            Content = _image;
            SizeChanged += (_, _) => Draw();
        }

        public IEnumerable<ISeries>? Series
        {
            get => (IEnumerable<ISeries>?)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        public IEnumerable<ICartesianAxis>? XAxes
        {
            get => (IEnumerable<ICartesianAxis>?)GetValue(XAxesProperty);
            set => SetValue(XAxesProperty, value);
        }

        public IEnumerable<ICartesianAxis>? YAxes
        {
            get => (IEnumerable<ICartesianAxis>?)GetValue(YAxesProperty);
            set => SetValue(YAxesProperty, value);
        }

        public IEnumerable<CoreSection>? Sections
        {
            get => (IEnumerable<CoreSection>?)GetValue(SectionsProperty);
            set => SetValue(SectionsProperty, value);
        }

        private static void OnChartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CartesianChart)d).Draw();
        }

        /// <summary>
        /// Redraws at the current size; nothing is drawn while the control has no area.
        /// Unset axes fall back to one default axis each.
        /// </summary>
        private void Draw()
        {
            if (ActualWidth < 1 || ActualHeight < 1)
            {
                return;
            }

            _chart.Width = (int)ActualWidth;
            _chart.Height = (int)ActualHeight;
            _chart.Series = Series ?? [];
            _chart.XAxes = XAxes ?? [new Axis()];
            _chart.YAxes = YAxes ?? [new Axis()];
            _chart.Sections = Sections ?? [];

            using var stream = new MemoryStream();
            _chart.SaveImage(stream, SKEncodedImageFormat.Png, 100);
            stream.Position = 0;

            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = stream;
            bitmap.EndInit();
            bitmap.Freeze();
            _image.Source = bitmap;
        }
    }
}

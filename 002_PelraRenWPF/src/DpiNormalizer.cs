/*
 * Adds an attached property that, when set to true on a Window, scales the window's root content
 * by 96 divided by the current DPI and caps the window size to the work area. The scale is applied
 * once the window handle exists, again on Loaded, and whenever a message hook sees WM_DPICHANGED.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace PelraRen.WPF
{
    public static class DpiNormalizer
    {
        public static readonly DependencyProperty EnableProperty =
            DependencyProperty.RegisterAttached("Enable", typeof(bool), typeof(DpiNormalizer),
                new PropertyMetadata(false, OnEnableChanged));

        public static void SetEnable(DependencyObject o, bool v) => o.SetValue(EnableProperty, v);
        public static bool GetEnable(DependencyObject o) => (bool)o.GetValue(EnableProperty);

        private static void OnEnableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only Windows are handled; on any other element the property has no effect.
            if (d is not Window win) return;

            if ((bool)e.NewValue)
            {
                win.SourceInitialized += (_, __) => Hook(win);
                win.Loaded += (_, __) => Apply(win);
            }
        }

        private const int WM_DPICHANGED = 0x02E0;

        private static void Hook(Window win)
        {
            if (PresentationSource.FromVisual(win) is HwndSource src)
            {
                // The hook leaves handled false and returns zero, so WPF still processes
                // WM_DPICHANGED itself after the scale is reapplied.
                src.AddHook((IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
                {
                    if (msg == WM_DPICHANGED)
                    {
                        Apply(win);
                    }
                    return IntPtr.Zero;
                });
                Apply(win);
            }
        }

        private static void Apply(Window win)
        {
            // 取得視窗目前的 DPI
            var dpi = VisualTreeHelper.GetDpi(win);

            // At 144 DPI (150%), sx = 96 / 144 ≈ 0.667, so content that WPF would draw 1.5 times
            // larger is shrunk back to its 96 DPI pixel size.
            double sx = 96.0 / dpi.PixelsPerInchX;
            double sy = 96.0 / dpi.PixelsPerInchY;

            // 1) 只縮小畫面，不影響 ActualWidth/Height
            if (win.Content is FrameworkElement root)
            {
                root.LayoutTransform = new ScaleTransform(sx, sy);
            }

            // 2) 讓視窗尺寸被邏輯像素約束（防止極端 125%/150% 時過大）
            var wa = SystemParameters.WorkArea;
            // WorkArea is already in logical units: a screen 1920 px wide at 150% gives 1280, and
            // MaxWidth 1280 is the whole screen.
            win.MaxWidth = Math.Floor(wa.Width);
            win.MaxHeight = Math.Floor(wa.Height);
        }
    }
}

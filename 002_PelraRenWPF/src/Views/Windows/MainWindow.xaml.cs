/*
 * Hosts the main UI. On Loaded it sizes and places the window for a 16:10 content area plus a
 * 48-unit title bar, hands its HWND to the view model and starts the device connection. A
 * WM_SIZING hook, added once the HWND exists, keeps that ratio while any edge or corner is
 * dragged. The view model gets two callbacks, a dialog that returns the chosen option and a
 * snackbar, so it can show UI without a reference to the window. Frames drop their back entry
 * after each navigation.
 */
using PelraRen.WPF.Services;
using PelraRen.WPF.ViewModels.Windows;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Wpf.Ui;
using Wpf.Ui.Controls;

namespace PelraRen.WPF.Views.Windows
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : FluentWindow
    {
        public MainWindowViewModel ViewModel { get; set; }

        private ISnackbarService _snackbarService;

        // 基準尺寸
        private const double BaseWidth = 1440;
        private const double BaseHeight = 900;
        /// <summary>
        /// Logical units added on top of the 16:10 content height; both the initial sizing and the
        /// resize hook treat the window as content plus this bar.
        /// </summary>
        private const double TitleBarHeight = 48;

        // 內容區 16:10（1.6）
        private const double ContentRatio = 16.0 / 10.0;  //1440/900=1.6

        // WM_SIZING 常數
        private const int WM_SIZING = 532;
        /// <summary>
        /// These are the WM_SIZING wParam values naming the dragged edge or corner; they decide
        /// which side of the rectangle is moved.
        /// </summary>
        private const int WMSZ_LEFT = 1;
        private const int WMSZ_RIGHT = 2;
        private const int WMSZ_TOP = 3;
        private const int WMSZ_BOTTOM = 6;
        private const int WMSZ_TOPLEFT = 4;
        private const int WMSZ_TOPRIGHT = 5;
        private const int WMSZ_BOTTOMLEFT = 7;
        private const int WMSZ_BOTTOMRIGHT = 8;

        public MainWindow(MainWindowViewModel viewModel)
        {
            Loaded += OnLoaded;
            SourceInitialized += MainWindow_SourceInitialized;
            
            ViewModel = viewModel;
            DataContext = this;

            ViewModel.ShowSnackbarAsync = ShowSnackbarAsync;
            ViewModel.ShowDialogAsync = ShowDialogAsync;

            InitializeComponent();

            //初始化Snackbar
            _snackbarService = new SnackbarService();
            // MainSnackbar is created by InitializeComponent, so the presenter can only be
            // attached after that call.
            _snackbarService.SetSnackbarPresenter(MainSnackbar);
        }

        /// <summary>
        /// Each navigation removes its back entry, so the Frames keep no back history: old pages
        /// are released and BrowseBack has nowhere to go.
        /// </summary>
        private void Frame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            ((System.Windows.Controls.Frame)sender).RemoveBackEntry();
        }

        /// <summary>
        /// 視窗載入時依工作區尺寸設定視窗初始大小與位置，並初始化裝置連線
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ApplyWindowSizeByDpi(); //一定要優先設定視窗大小，否則會影響到子視窗的細部設定

            // The handle exists by now because SourceInitialized fires before Loaded, and it is
            // assigned before InitPF200Connect runs.
            ViewModel.HWnd = new WindowInteropHelper(this).Handle;

            ViewModel.InitPF200Connect();
        }

        /// <summary>
        /// Example with a 1920×1040 logical work area: 1040 − 80 = 960 gives width 1536, so Width
        /// is 1536, Height is 1008 and Left is 192. With 1280×1000, 920 × 1.6 = 1472 is too wide,
        /// so the width is 1280, the content is 800 and Height is 848.
        /// </summary>
        private void ApplyWindowSizeByDpi()
        {
            var workWidth = SystemParameters.WorkArea.Width;   //是工作區的寬度 = 螢幕寬度 - 系統保留區域 (如工作欄)
            var workHeight = SystemParameters.WorkArea.Height;
            var screenWidth = SystemParameters.PrimaryScreenWidth;  //完整螢幕寬度。不受系統工具列影響。用於居中（相對螢幕）

            // 工作區高度扣掉一些固定邊距（按需調整）
            double availableHeight = Math.Max(0, workHeight - 80);

            // 根據可用高度推導出理想寬度
            double targetWidth = availableHeight * ContentRatio;

            // 若超出工作區寬度，則以寬度為主並反推高度
            if (targetWidth > workWidth)
            {
                targetWidth = workWidth;
                availableHeight = targetWidth / ContentRatio;
            }

            Width = targetWidth;
            Height = availableHeight + TitleBarHeight; // 加上自訂標題列高度

            Left = (screenWidth - targetWidth) / 2; // 水平居中
            Top = SystemParameters.WorkArea.Top + 20; //位於最上方+20px,即普通的窗口剛開啟時出現的位置
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            var source = PresentationSource.FromVisual(this) as HwndSource;
            source?.AddHook(WndProc);
        }

        /// <summary>
        /// lParam points to the drag RECT in physical pixels. The size is converted to logical
        /// units and the title bar is taken off. The missing dimension is recomputed from 16:10,
        /// the title bar is added back, and the RECT is written back so Windows uses the corrected
        /// size.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SIZING)
            {
                var rect = Marshal.PtrToStructure<RECT>(lParam);
                int edge = wParam.ToInt32();
                var dpi = VisualTreeHelper.GetDpi(this);
                double scale = dpi.DpiScaleX; // X 和 Y DPI縮放應該都是相同

                // 原始寬高（實體像素）
                double windowWidth = rect.Right - rect.Left;
                double windowHeight = rect.Bottom - rect.Top;

                // 換算為 WPF 單位（邏輯像素）
                double logicalWidth = windowWidth / scale;
                double logicalHeight = windowHeight / scale;

                double newLogicalWidth = logicalWidth;
                double newLogicalHeight = Math.Max(0, logicalHeight - TitleBarHeight);

                double enforcedWidth = newLogicalWidth;
                double enforcedHeight = newLogicalHeight;

                bool isHorizontal = (edge == WMSZ_LEFT || edge == WMSZ_RIGHT);
                bool isVertical = (edge == WMSZ_TOP || edge == WMSZ_BOTTOM);
                bool isCorner = (edge == WMSZ_TOPLEFT || edge == WMSZ_TOPRIGHT || edge == WMSZ_BOTTOMLEFT || edge == WMSZ_BOTTOMRIGHT);

                // Side and corner drags keep the width and derive the height; top and bottom drags
                // derive the width from the content height.
                if (isHorizontal || isCorner)
                {
                    enforcedHeight = newLogicalWidth / ContentRatio;
                }
                else if (isVertical)
                {
                    enforcedWidth = newLogicalHeight * ContentRatio;
                }

                double finalLogicalWidth = enforcedWidth;
                double finalLogicalHeight = enforcedHeight + TitleBarHeight;

                // Example at 150%: dragging the right edge to 1800×1200 px gives 1200×800 logical.
                // The height becomes 1200 / 1.6 + 48 = 798, a gap of 2 > 1/1.5, so Bottom = Top +
                // round(798 × 1.5) = 1197. The width already matches and is left alone. The
                // threshold is one physical pixel.
                if (Math.Abs(logicalWidth - finalLogicalWidth) > 1.0 / scale)
                {
                    int enforcedPixelWidth = (int)Math.Round(finalLogicalWidth * scale);
                    // Drags on the left edge or a left corner keep Right fixed; every other drag
                    // keeps Left fixed.
                    if (edge == WMSZ_LEFT || edge == WMSZ_TOPLEFT || edge == WMSZ_BOTTOMLEFT)
                        rect.Left = rect.Right - enforcedPixelWidth;
                    else
                        rect.Right = rect.Left + enforcedPixelWidth;
                }

                if (Math.Abs(logicalHeight - finalLogicalHeight) > 1.0 / scale)
                {
                    int enforcedPixelHeight = (int)Math.Round(finalLogicalHeight * scale);
                    // Drags on the top edge or a top corner keep Bottom fixed; all others move
                    // Bottom.
                    if (edge == WMSZ_TOP || edge == WMSZ_TOPLEFT || edge == WMSZ_TOPRIGHT)
                        rect.Top = rect.Bottom - enforcedPixelHeight;
                    else
                        rect.Bottom = rect.Top + enforcedPixelHeight;
                }

                // false is passed because RECT holds only ints, so there is no old substructure to
                // free.
                Marshal.StructureToPtr(rect, lParam, false);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// The fields follow the Win32 RECT order (left, top, right, bottom), which PtrToStructure
        /// and StructureToPtr depend on.
        /// </summary>
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// 顯示對話框，選項按鈕可水平或直排顯示
        /// </summary>
        /// <param name="message"></param>
        /// <param name="options"></param>
        /// <param name="title"></param>
        /// <param name="closeText"></param>
        /// <param name="useVertical"></param>
        /// <returns></returns>
        public async Task<int> ShowDialogAsync(string message, string[] options, string title = "", string closeText = "Close", bool useVertical = false)
        {
            // Stays 0 unless an option button sets it, so closing the vertical dialog with its
            // close button returns 0.
            int resultValue = 0;
            ContentDialog? dialog = null;

            // The two modes return different values: vertical returns the 1-based index of the
            // clicked option, horizontal returns a Commons.ShowDialog.Type.Button constant.
            if (useVertical)
            {
                // 自定義內容（可切換）：直排按鈕
                var verticalPanel = new System.Windows.Controls.StackPanel
                {
                    Margin = new Thickness(0),
                };

                verticalPanel.Children.Add(new TextBlock
                {
                    Text = message,
                    Margin = new Thickness(0, 0, 0, 12)
                });

                var buttonPanel = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Vertical, HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch };
                for (int i = 0; i < options.Length; i++)
                {
                    var button = new Button
                    {
                        Content = options[i],
                        Height = 36,
                        Margin = new Thickness(0, 0, 0, i < options.Length - 1 ? 6 : 0),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                        Appearance = i == 0 ? ControlAppearance.Primary : ControlAppearance.Secondary
                    };

                    // A per-iteration copy is needed because the for variable i is shared by all
                    // iterations and would equal options.Length by the time a button is clicked;
                    // options[0] yields 1.
                    int result = i + 1;
                    button.Click += (s, e) =>
                    {
                        resultValue = result;
                        // dialog is still null when this handler is created but is assigned before
                        // ShowAsync, so the null-conditional finds it at click time.
                        dialog?.Hide(ContentDialogResult.None);
                    };

                    buttonPanel.Children.Add(button);
                }

                verticalPanel.Children.Add(buttonPanel);

                dialog = new ContentDialog(RootContentDialogHost)
                {
                    Title = title,
                    Content = verticalPanel,
                    CloseButtonText = closeText
                };

                await dialog.ShowAsync();

                return resultValue;
            }
            else
            {
                // 預設語法：水平排列
                dialog = new ContentDialog(RootContentDialogHost)
                {
                    Title = title,
                    Content = message,
                    CloseButtonText = closeText
                };

                // Only the first two options get buttons; further entries are ignored, and an
                // empty array leaves only the close button.
                if (options.Length > 0)
                    dialog.PrimaryButtonText = options[0];
                if (options.Length > 1)
                    dialog.SecondaryButtonText = options[1];

                var result = await dialog.ShowAsync();
                switch (result)
                {
                    case ContentDialogResult.Primary:
                        return Commons.ShowDialog.Type.Button.Primary;
                    case ContentDialogResult.Secondary:
                        return Commons.ShowDialog.Type.Button.Secondary;
                    default:
                        return Commons.ShowDialog.Type.Button.Default;
                }
            }
        }

        /// <summary>
        /// There is no await here, so the snackbar is shown synchronously and the returned task is
        /// already complete.
        /// </summary>
        public async Task ShowSnackbarAsync(string title, string message, ControlAppearance appearance = ControlAppearance.Light, IconElement? icon = null, double timeoutSeconds = 0)
        {
            _snackbarService.Show(title, message, appearance, icon, TimeSpan.FromSeconds(timeoutSeconds));
        }
    }
}

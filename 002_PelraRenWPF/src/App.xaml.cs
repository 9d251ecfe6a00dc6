/*
 * Runs the application as a single instance. It prepares the AppData folder, the database and the
 * INI settings, applies the saved culture or the system culture, then shows the main window.
 * Closing the main window is cancelled once, so a database auto backup can run while the window is
 * disabled. The _isSafeToClose flag then lets the second, programmatic Close through.
 */
using PelraRen.WPF.Config;
using PelraRen.WPF.Helpers;
using PelraRen.WPF.Services;
using PelraRen.WPF.ViewModels.Windows;
using PelraRen.WPF.Views.Windows;
using System;
using System.Windows;

namespace PelraRen.WPF
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Stays false until the backup attempt in MainWindowClosing ends; once true, the next
        /// Closing event is not cancelled.
        /// </summary>
        private bool _isSafeToClose = false;

        private void OnStartup(object sender, StartupEventArgs e)
        {
            //單一實例啟動
            if (IsApplicationAlreadyRunning())
            {
                //直接關閉當前實例
                Current.Shutdown();
                // Shutdown does not leave this method, so the return keeps the duplicate instance
                // from opening the database or a window.
                return;
            }

            // 確保 AppData 目錄存在（跨平台）
            System.IO.Directory.CreateDirectory(PathConfig.AppDataDirectory);

            // 初始化資料庫
            DbService.Init(PathConfig.DbFile, "DB_PASSWORD_PLACEHOLDER");

            // Reading these properties and discarding the values runs their getters at this point,
            // after DbService.Init, in this order.
            _ = DbConfig.DbVersion;
            _ = DbConfig.Unit;
            _ = DbConfig.SelectedProfileId;

            IniConfig.IniPath = PathConfig.IniFile;

            _ = IniConfig.IsInitialized;

            // 讀取使用者的語言設定
            var culture = new System.Globalization.CultureInfo(
                CultureHelper.Normalize(IniConfig.CultureName ?? System.Globalization.CultureInfo.CurrentCulture.Name)
            );

            // 更新語言管理器
            LanguageManager.Instance.ChangeLanguage(culture);

            Window window = new MainWindow(new MainWindowViewModel());
            window.Closing += MainWindowClosing;
            window.Show();
        }

        private async void MainWindowClosing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_isSafeToClose) return;

            e.Cancel = true;

            var mainWindow = sender as Window;

            if (mainWindow != null)
            {
                // 鎖定視窗
                mainWindow.IsEnabled = false;

                try
                {
                    try
                    {
                        await DbService.AutoBackup();
                    }
                    catch (Exception)
                    {
                        // 備份失敗不影響關閉
                    }
                }
                finally
                {
                    _isSafeToClose = true;
                    // Close is queued on the dispatcher instead of being called directly. If
                    // AutoBackup finishes synchronously, this code is still inside the Closing
                    // handler, and WPF does not allow Close there. The second Closing sees
                    // _isSafeToClose and proceeds.
                    await Current.Dispatcher.InvokeAsync(() => mainWindow.Close());
                }
            }
        }

        private static bool IsApplicationAlreadyRunning()
        {
            // The current process is always in this list, so a count above one means another
            // process with the same name is running.
            return System.Diagnostics.Process.GetProcessesByName(
                System.Diagnostics.Process.GetCurrentProcess().ProcessName).Length > 1;
        }
    }
}

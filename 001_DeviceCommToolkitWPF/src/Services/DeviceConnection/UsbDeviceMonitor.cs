using CommunityToolkit.Mvvm.Input;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;

namespace DeviceCommToolkit.WPF.Services.DeviceConnection
{
    /// <summary>
    /// Provides functionality for monitoring USB device notifications, including device insertion and removal, 
    /// and managing the registration and deregistration of device notification handlers.
    /// </summary>
    /// <remarks>
    /// This class facilitates detecting USB device changes by listening to specific Windows messages. It includes 
    /// methods for registering a window to receive USB device notifications, unregistering the window from receiving 
    /// notifications, and monitoring Windows messages to trigger device connection or disconnection events.
    /// </remarks>
    public static class UsbDeviceMonitor
    {
        // 定義 Windows 消息常數
        private const int WM_DEVICECHANGE = 0x0219;
        /// <summary>
        /// The Win32 WM_DEVICECHANGE wParam code for a device that was added.
        /// </summary>
        private const int DBT_DEVICEARRIVAL = 0x8000; // new device connected
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004; // device removed
        /// <summary>
        /// Value of the header's dbch_devicetype that means the full interface structure, including
        /// dbcc_name, follows it.
        /// </summary>
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        /// <summary>
        /// Tells RegisterDeviceNotification that hRecipient is a window handle, so notifications
        /// arrive as messages to that window.
        /// </summary>
        private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000; // 註冊窗口通知

        // 定義結構體，用於設備接口通知及設備路徑
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            /// <summary>
            /// Sequential layout plus CharSet.Auto makes the marshaller use wide characters on
            /// Windows, which must match the native layout.
            /// </summary>
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            /// <summary>
            /// A 255-character inline buffer; longer device paths are truncated.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string dbcc_name;
        }

        // 定義結構體，用於裝載和解析設備資訊
        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_HDR
        {
            /// <summary>
            /// Read before the full structure to check the device type, because lParam can point to
            /// other broadcast structures.
            /// </summary>
            public int dbch_size;
            public int dbch_devicetype;
            public int dbch_reserved;
        }

        // 使用 Windows API
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter, uint Flags);

        /// <summary>
        /// Returns false on failure; the result is ignored and the handle is cleared either way.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterDeviceNotification(IntPtr Handle);

        // 用於裝載註冊的通知句柄
        private static IntPtr notificationHandle = IntPtr.Zero;

        // 定義 GUID 用於 USB 設備接口
        private static readonly Guid GuidDevInterfaceUSBDevice = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");

        /// <summary>
        /// The arguments are (vendorId, productId), in that order.
        /// </summary>
        public static Action<uint, uint>? OnDeviceInserted { get; set; }
        public static Action<uint, uint>? OnDeviceRemoved { get; set; }

        /// <summary>
        /// Calling this again overwrites notificationHandle without unregistering, so the earlier
        /// registration can no longer be released through Unregister.
        /// </summary>
        public static void Register(IntPtr windowHandle)
        {
            // 設備接口通知結構體
            DEV_BROADCAST_DEVICEINTERFACE devBroadcastDevInterface = new DEV_BROADCAST_DEVICEINTERFACE
            {
                dbcc_size = Marshal.SizeOf(typeof(DEV_BROADCAST_DEVICEINTERFACE)),
                dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE,
                dbcc_reserved = 0,
                dbcc_classguid = GuidDevInterfaceUSBDevice, // 此 GUID 用於監控 USB 設備
                dbcc_name = string.Empty
            };

            // 構建通知注冊
            IntPtr devBroadcastDevInterfacePtr = Marshal.AllocHGlobal(devBroadcastDevInterface.dbcc_size);
            Marshal.StructureToPtr(devBroadcastDevInterface, devBroadcastDevInterfacePtr, true);

            // 註冊窗口通知
            notificationHandle = RegisterDeviceNotification(windowHandle, devBroadcastDevInterfacePtr, DEVICE_NOTIFY_WINDOW_HANDLE);
            // The filter is read during the call only, so its buffer is freed at once.
            Marshal.FreeHGlobal(devBroadcastDevInterfacePtr);
        }

        public static void Unregister()
        {
            if (notificationHandle != IntPtr.Zero)
            {
                UnregisterDeviceNotification(notificationHandle);
                notificationHandle = IntPtr.Zero;
            }
        }

        // 捕捉 Windows 消息
        public static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Always returns zero and never sets handled, so other hooks still see the message.
            if (msg == WM_DEVICECHANGE)
            {
                int eventType = wParam.ToInt32();

                // Other device-change events, such as query-remove, are ignored.
                if (eventType == DBT_DEVICEARRIVAL || eventType == DBT_DEVICEREMOVECOMPLETE)
                {
                    // 讀取設備信息
                    DEV_BROADCAST_HDR deviceBroadcastHeader = Marshal.PtrToStructure<DEV_BROADCAST_HDR>(lParam);

                    if (deviceBroadcastHeader.dbch_devicetype == DBT_DEVTYP_DEVICEINTERFACE)
                    {
                        // Valid only while the message is being handled; the string is copied out
                        // before returning.
                        var devBroadcastDevInterface = Marshal.PtrToStructure<DEV_BROADCAST_DEVICEINTERFACE>(lParam);
                        string devicePath = devBroadcastDevInterface.dbcc_name;

                        // 使用正則表達式解析 VID 和 PID
                        Match match = Regex.Match(devicePath, @"VID_([0-9A-F]{4})&PID_([0-9A-F]{4})", RegexOptions.IgnoreCase);

                        // Paths without a VID_xxxx&PID_xxxx pattern, such as non-USB interfaces,
                        // raise no event.
                        if (match.Success)
                        {
                            string vid = match.Groups[1].Value;
                            string pid = match.Groups[2].Value;

                            // The regex already guarantees 4 hex digits, so these parses succeed.
                            // For example, VID_04D8 gives 0x04D8, which is 1240.
                            if (uint.TryParse(vid, System.Globalization.NumberStyles.HexNumber, null, out uint vendorId) &&
                                uint.TryParse(pid, System.Globalization.NumberStyles.HexNumber, null, out uint productId))
                            {
                                // 区分插入和移除
                                if (eventType == DBT_DEVICEARRIVAL)
                                    OnDeviceInserted?.Invoke(vendorId, productId);
                                else
                                    OnDeviceRemoved?.Invoke(vendorId, productId);
                            }
                        }
                    }
                }
            }

            return IntPtr.Zero;
        }
    }
}

/*
 * Manages the connection to a PF200 USB device and exchanges commands with it. Construction hooks
 * the window's message loop so UsbDeviceMonitor can report plugged-in devices. It then tries the
 * first entry of DeviceList.Usb, and tries the second if that fails before any connection has
 * succeeded. Received bytes flow from DeviceConnectServices into PF200Parsing, and parsed commands
 * come out as OnParsing events. SendCommandAsync allows one pending request at a time and
 * completes with the next parsed command or a timeout. Only one connection exists at a time.
 */
using DeviceCommToolkit.WPF.Services.DeviceConnection;
using PelraRen.WPF.Commons;
using PelraRen.WPF.Models.Shared;
using VallerixCommand.Core.Device.PF200;
using VallerixCommand.Core.Models;
using System.Windows.Interop;
using Timer = System.Timers.Timer;

namespace PelraRen.WPF.Services.PF200
{
    public class PF200Services
    {
        private UsbDevice? _usbDevice = null;
        private DeviceConnectServices? _deviceConnect = null;
        /// <summary>
        /// Becomes true after the first successful connection and stays true across disconnects. It
        /// ends the startup fallback and sends later insertions through the waiting path.
        /// </summary>
        private bool _deviceConnectInit = false;
        private PF200Parsing? _commandParsing = null;

        /// <summary>
        /// Makes a second SendCommandAsync call fail with Locked while one is pending; Cleanup
        /// resets it.
        /// </summary>
        private bool _isAsyncWorking = false;
        private int _retry = 0;

        #region 事件區
        public event Action<bool> OnConnect;
        public event Action<bool> OnDisconnect;
        public event Action<Command> OnParsing;
        #endregion

        public PF200Services(nint hWnd)
        {
            UsbDeviceMonitorInit(hWnd);
            PF200ConnectOnStart();
        }

        /// <summary>
        /// USB 裝置監控初始化
        /// </summary>
        /// <param name="hWnd"></param>
        private void UsbDeviceMonitorInit(nint hWnd)
        {
            // 將 UsbDeviceMonitor 的處理方法連動到接收原生視窗訊息的事件中
            HwndSource? source = HwndSource.FromHwnd(hWnd);
            // FromHwnd returns null when no HwndSource exists for the handle, in which case no
            // hook is added.
            source?.AddHook(UsbDeviceMonitor.WndProc);

            // 註冊視窗接收裝置訊息
            UsbDeviceMonitor.Register(hWnd);

            // 初始化設備事件回呼，監聽裝置插拔
            UsbDeviceMonitor.OnDeviceInserted = (vid, pid) => {
                // Insertions whose vendor and product IDs match no entry in DeviceList.Usb are
                // ignored.
                var usbDevice = DeviceList.Usb.FirstOrDefault(d => d.VendorId == vid && d.ProductId == pid);
                if (usbDevice == null)
                {
                    return;
                }

                // 如果 _deviceConnect 為 null，代表裝置未連線或連接有問題的時候
                // 則可以直接重新執行連線
                if (_deviceConnect == null && !_deviceConnectInit)
                {
                    // Only reached before any connection has succeeded. Once _deviceConnectInit is
                    // true, even a fully disconnected service takes the waiting branch, and its
                    // loop exits at once.
                    Connect(usbDevice);
                }
                else
                {
                    // 如果已經有裝置連線，則需要等待斷線清除後，才能重連
                    _ = Task.Run(() => {
                        // Polls every 100 ms on a pool thread, for up to 30 seconds, until the
                        // current connection is cleared by a disconnect or a failed connect; on
                        // timeout the insertion is dropped.
                        var start = DateTime.Now;
                        while (_deviceConnect != null && (DateTime.Now - start).TotalMilliseconds < 30000)
                        {
                            Thread.Sleep(100);
                        }

                        if ((DateTime.Now - start).TotalMilliseconds >= 30000) 
                        { 
                            return; 
                        }

                        if (_deviceConnect == null)
                        {
                            Connect(usbDevice);
                        }
                    });
                }
            };
            UsbDeviceMonitor.OnDeviceRemoved = (vid, pid) => { };
        }

        /// <summary>
        /// 檢測到支援的裝置後，就自動進行連結
        /// </summary>
        private void PF200ConnectOnStart()
        {
            // Startup always tries the first listed device; OnConnectInternal moves on to the
            // second if this attempt reports failure.
            Connect(DeviceList.Usb[0]);
        }

        /// <summary>
        /// 連接裝置
        /// </summary>
        /// <param name="usbDevice">Usb類型裝置</param>
        /// <returns></returns>
        private async void Connect(UsbDevice usbDevice)
        {
            // Refuses to start while a connection or parser already exists, so at most one device
            // session is active.
            if (_deviceConnect != null || _commandParsing != null)
            {
                return;
            }

            _usbDevice = usbDevice;

            _deviceConnect = new DeviceConnectServices(_usbDevice.DeviceType);
            _commandParsing = new PF200Parsing();

            BindDeviceEvents();

            _deviceConnect.Connect(_usbDevice.ProductId, _usbDevice.VendorId);
        }

        /// <summary>
        /// Bind Device Event
        /// </summary>
        private void BindDeviceEvents()
        {
            if (_deviceConnect == null || _commandParsing == null)
            {
                return;
            }

            _deviceConnect.OnConnect += OnConnectInternal;
            _deviceConnect.OnDisconnect += OnDisconnectInternal;
            _deviceConnect.OnRead += OnReadInternal;
            _commandParsing.OnParsing += OnParsingInternal;
        }

        /// <summary>
        /// Unbind Device Event
        /// </summary>
        private void UnbindDeviceEvents()
        {
            if (_deviceConnect == null || _commandParsing == null)
            {
                return;
            }

            // Removes the same method references that BindDeviceEvents added. Callers run it
            // before clearing the fields, because it does nothing once either field is null.
            _deviceConnect.OnConnect -= OnConnectInternal;
            _deviceConnect.OnDisconnect -= OnDisconnectInternal;
            _deviceConnect.OnRead -= OnReadInternal;
            _commandParsing.OnParsing -= OnParsingInternal;
        }

        /// <summary>
        /// 裝置連線成功內部實作
        /// </summary>
        /// <param name="status"></param>
        private void OnConnectInternal(bool status)
        {
            // On success the flag ends the startup fallback and the status is passed to
            // subscribers; a failed attempt is not passed on.
            if (status == true)
            {
                _deviceConnectInit = true;
                OnConnect?.Invoke(status);
            }
            else
            {
                UnbindDeviceEvents();
                _deviceConnect = null;
                _commandParsing = null;

                // 初次連線才需要判斷是否需要連接第一個預設裝置
                if (_deviceConnectInit)
                {
                    return;
                }

                // 如果裝置斷線已經是第一個預設裝置了，就再重連第二個
                if (_usbDevice == DeviceList.Usb[0])
                {
                    Connect(DeviceList.Usb[1]);
                }
            }
        }

        /// <summary>
        /// 裝置斷線實作
        /// </summary>
        /// <param name="status"></param>
        private void OnDisconnectInternal(bool status)
        {
            // Only a true status tears the session down. That leaves the fields as a later
            // insertion expects, while _deviceConnectInit stays true.
            if (status == true)
            {
                UnbindDeviceEvents();
                _deviceConnect = null;
                _commandParsing = null;
                _usbDevice = null;

                OnDisconnect?.Invoke(status);
            }
        }

        /// <summary>
        /// Read
        /// </summary>
        /// <param name="devicePayloadBuffer"></param>
        private void OnReadInternal(byte[] devicePayloadBuffer)
        {
            _commandParsing.Read(devicePayloadBuffer);
        }

        private void OnError(int errorCode)
        {

        }

        /// <summary>
        /// Parsing
        /// </summary>
        /// <param name="command"></param>
        private void OnParsingInternal(Command command)
        {
            OnParsing?.Invoke(command);
        }

        /// <summary>
        /// Send Command
        /// </summary>
        /// <param name="payloadBuffer"></param>
        public void SendCommand(byte[] payloadBuffer)
        {
            // Does nothing when there is no connection, whereas SendCommandAsync throws in that
            // case.
            if (_deviceConnect == null || _commandParsing == null)
            {
                return;
            }

            // Packet
            byte[] packetBuffer = _commandParsing.Packet(payloadBuffer);

            _deviceConnect.Send(packetBuffer);
        }

        /// <summary>
        /// Async Send Command
        /// </summary>
        /// <param name="payloadBuffer"></param>
        /// <param name="commandTimeoutMs">外部命令等待 timeout（隊列模式不需要，獨佔模式需要）</param>
        /// <param name="readTimeoutMs">1 秒內必須收到資料，否則判定裝置沒回應（獨佔必須 / 隊列可選）</param>
        /// <returns></returns>
        /// <exception cref="AppException"></exception>
        public async Task<Command> SendCommandAsync(byte[] payloadBuffer, int commandTimeoutMs = 5000, int readTimeoutMs = 1000)
        {
            if (_deviceConnect == null || _commandParsing == null)
            {
                throw new AppException(ErrorCode.PF200.Unknown, "Device not connected");
            }

            // The result is simply the next parsed command, so only one awaited command can be
            // pending at a time.
            if (_isAsyncWorking)
            {
                throw new AppException(ErrorCode.PF200.Locked, "Async command already in progress");
            }

            _isAsyncWorking = true;

            // Both timers are one-shot and raise Elapsed on thread-pool threads, so completion may
            // come from a timer or from the parser; the TrySet calls let only the first outcome
            // take effect.
            var tcs = new TaskCompletionSource<Command>();

            // 外部命令 timeout（隊列模式不需要，獨佔模式需要）
            var responseTimer = new Timer(commandTimeoutMs) { AutoReset = false };

            // 1 秒內必須收到資料，否則判定裝置沒回應（獨佔必須 / 隊列可選）
            var readTimer = new Timer(readTimeoutMs) { AutoReset = false };

            responseTimer.Elapsed += (s, e) => {
                Cleanup();
                tcs.TrySetException(new AppException(ErrorCode.PF200.ReadTimeout, "Device response timeout"));
                return;
            };

            readTimer.Elapsed += (s, e) => {
                Cleanup();
                tcs.TrySetException(new AppException(ErrorCode.PF200.ReadNull, "No data received for 1 second"));
                return;
            };

            void ParsingHandler(Command cmd)
            {
                Cleanup();
                tcs.TrySetResult(cmd);
            }

            void ReadHandler(byte[] buffer)
            {
                // The first data read stops only the first-data timer; the overall response timer
                // keeps running until a command is parsed.
                readTimer.Stop();
            }

            // A disconnect while the command waits clears both fields, so they may be null here.
            void Cleanup()
            {
                _commandParsing?.OnParsing -= ParsingHandler;
                _deviceConnect?.OnRead -= ReadHandler;

                responseTimer.Stop();
                responseTimer.Dispose();

                readTimer.Stop();
                readTimer.Dispose();

                _isAsyncWorking = false;
            }

            // Handlers are attached and timers started before the send, so a fast reply cannot
            // arrive before anything is listening.
            _deviceConnect.OnRead += ReadHandler;
            _commandParsing.OnParsing += ParsingHandler;

            // 啟動倒數（commandTimeout 為最終保險，讓使用者永不卡死）
            responseTimer.Start();
            readTimer.Start();

            try
            {
                SendCommand(payloadBuffer);

                // Timeouts surface here as an AppException from the awaited task, after Cleanup
                // has already run.
                return await tcs.Task;
            }
            catch (AppException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception, for instance from packing or sending, is wrapped after
                // Cleanup, so the lock is released and the timers are stopped.
                Cleanup();

                // 包成 AppException
                throw new AppException(ErrorCode.PF200.Unknown, "Unknown error in SendCommandAsync", ex);
            }
        }
    }
}

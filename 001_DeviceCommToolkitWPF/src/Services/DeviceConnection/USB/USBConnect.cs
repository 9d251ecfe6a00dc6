/*
 * Connects to a Windows HID device chosen by vendor and product ID, writes outgoing bytes as
 * chunked reports and reads incoming reports on a background loop. Connect enumerates matching
 * devices with a short retry, opens the first one, starts the listener and reports the outcome
 * through OnConnectInvoke and OnErrorInvoke. Send and the listener share the packet parser and
 * device handle that Connect sets up and Disconnect clears. Disconnect cancels the listener's
 * token before closing the device, and a failed read calls Disconnect by itself.
 */
using DeviceCommToolkit.WPF.Exceptions;
using DeviceCommToolkit.WPF.Models;
using Device.Net;
using Hid.Net;
using Hid.Net.Windows;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DeviceCommToolkit.WPF.Services.DeviceConnection.USB
{
    public class USBConnect : BaseDeviceConnect
    {
        #region Properties
        /// <summary>
        /// Set by Connect and nulled by Disconnect; Send and the listener loop both read it.
        /// </summary>
        private HidDevice? _device;


        /// <summary>
        /// Per instance; every listed device type keeps its default of 4.
        /// </summary>
        private int MTU { get; set; } = 4;
        /// <summary>
        /// Replaced on every listener start; its token tells the loop whether a read failure came
        /// from a requested Disconnect.
        /// </summary>
        private System.Threading.CancellationTokenSource? _listenTokenSource;
        #endregion

        #region Constructor
        public USBConnect()
        {

        }
        #endregion

        #region Override

        public override async Task<bool> Connect(ConnectInfo connectInfo)
        {
            try
            {
                Debug.WriteLine($"[Log] {nameof(USBConnect)}.{nameof(Connect)}, Connecting, VID {connectInfo.VendorId:X4}, PID {connectInfo.ProductId:X4}");

                // TimerStop is reached on the success path and in both catch blocks.
                TimerStart();

                _connectInfo = connectInfo;
                // Built per connection from the device type, so Send wraps chunks and the listener
                // unwraps reports with the same parser.
                _packetParsing = new Services.Packet.PacketParsing(_connectInfo.DeviceType);
             
                IDeviceFactory deviceFactory = new FilterDeviceDefinition(_connectInfo.VendorId, _connectInfo.ProductId).CreateWindowsHidDeviceFactory();

                var deviceList = (await deviceFactory.GetConnectedDeviceDefinitionsAsync()).ToList();
                // If the first enumeration finds nothing, enumeration is polled again up to 20
                // times, stopping at the first non-empty result.
                if (deviceList.Count == 0)
                {
                    const int delayMs = 2000 / 20; // 總共 2 秒，每次 100 ms
                    for (int attempt = 1; attempt <= 20; attempt++)
                    {
                        await Task.Delay(delayMs);
                        deviceList = (await deviceFactory.GetConnectedDeviceDefinitionsAsync()).ToList();
                        Debug.WriteLine($"[Log] {nameof(USBConnect)}.{nameof(Connect)}, Enum attempt {attempt}, Count {deviceList.Count}");
                        if (deviceList.Count > 0) break;
                    }
                }
                // Still empty after the retries: the ConnectionException is caught below, and its
                // DeviceNotFound code is reported through OnErrorInvoke.
                if (deviceList.Count == 0)
                    throw new ConnectionException(ErrorCode.USB.DeviceNotFound, $"{nameof(USBConnect)}.{nameof(Connect)}, Device not found");

                // When several devices match the VID and PID, only the first definition is opened.
                _device = (HidDevice)await deviceFactory.GetDeviceAsync(deviceList[0]);

                await _device.InitializeAsync();

                // Started only after InitializeAsync, because the loop begins reading from _device
                // straight away.
                USBListening();

                IsConnected = true;

                Debug.WriteLine($"[Log] {nameof(USBConnect)}.{nameof(Connect)}, Connected");

                TimerStop();

                OnConnectInvoke(true);
                return true;
            }
            catch (DeviceCommToolkitException deviceCommToolkitex)
            {
                TimerStop();

                // Toolkit exceptions report their own code, while any other failure is mapped to
                // ConnectFailed below.
                OnErrorInvoke(deviceCommToolkitex.ErrorCode);
                OnConnectInvoke(false);
                return false;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[Exception] {nameof(USBConnect)}.{nameof(Connect)}, Message: {ex.Message}");

                TimerStop();

                OnErrorInvoke(ErrorCode.USB.ConnectFailed);
                OnConnectInvoke(false);
                return false;
            }
        }

        public override async Task<bool> Disconnect()
        {
            try
            {
                Debug.WriteLine($"[Log] {nameof(USBConnect)}.{nameof(Disconnect)}, Disconnecting");

                // Without cancelling before Close, the IOException from the pending read would
                // raise ReadFailed and start a second Disconnect.
                _listenTokenSource?.Cancel();  // 先通知 USBListening 停止

                if (_device != null)
                {
                    _device.Close();
                    _device = null;
                }

                // A listener read still in flight after this yields an empty payload through the
                // ?? fallback.
                _packetParsing = null;

                IsConnected = false;

                Debug.WriteLine($"[Log] {nameof(USBConnect)}.{nameof(Disconnect)}, Disconnected");

                OnDisconnectInvoke(true);
                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[Exception] {nameof(USBConnect)}.{nameof(Disconnect)}, Message: {ex.Message}");

                OnDisconnectInvoke(false);
                return false;
            }
        }

        /// <summary>
        /// Failures are reported only through OnErrorInvoke, so callers cannot await completion or
        /// catch errors.
        /// </summary>
        public override async void Send(byte[] buffer)
        {
            try
            {
                // Requires a completed Connect; otherwise NotConnected is reported and nothing is
                // written.
                if (_device == null || !_device.IsInitialized)
                    throw new ConnectionException(ErrorCode.General.NotConnected, $"{nameof(USBConnect)}.{nameof(Send)}, Device not connected");
                if(_packetParsing == null)
                    throw new CommunicationException(ErrorCode.General.Unknown, $"{nameof(USBConnect)}.{nameof(Send)}, `_packetParsing` is null");

                int offset = 0;
                while (offset < buffer.Length)
                {
                    // With MTU 4, a 10-byte buffer goes out as chunks of 4, 4 and 2 bytes, one
                    // report each.
                    int chunkSize = Math.Min(MTU, buffer.Length - offset);
                    var chunk = buffer.Skip(offset).Take(chunkSize).ToArray();

                    //Packet Process
                    var packet = _packetParsing.Packet(chunk);
                    // Array.Resize zero-fills the tail, padding short packets to the device's
                    // report size; longer packets are written unchanged.
                    if (packet!.Length < (int)_device.WriteBufferSize)
                        Array.Resize(ref packet, (int)_device.WriteBufferSize);

                    await _device.WriteAsync(packet);
                    // Pauses 10 ms after each report, so a 10-byte buffer at MTU 4 spends at least
                    // 30 ms in delays.
                    await Task.Delay(10);

                    offset += chunkSize;
                }

            }
            catch (DeviceCommToolkitException deviceCommToolkitex)
            {
                OnErrorInvoke(deviceCommToolkitex.ErrorCode);
            }
            catch (System.IO.IOException ioEx)
            {
                // IO errors are logged separately but map to the same WriteFailed code as other
                // failures.
                Debug.WriteLine($"[IOException] {nameof(USBConnect)}.{nameof(Send)}, Message: {ioEx.Message}");

                OnErrorInvoke(ErrorCode.USB.WriteFailed);
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[Exception] {nameof(USBConnect)}.{nameof(Send)}, Message: {ex.Message}");

                OnErrorInvoke(ErrorCode.USB.WriteFailed);
            }
        }
        #endregion

        #region Method
        private void USBListening()
        {
            _listenTokenSource = new CancellationTokenSource();
            var token = _listenTokenSource.Token;

            // ReadAsync gets no token, so a blocked read ends only when the device is closed; the
            // token is checked between reads.
            Task.Run(async () =>
            {
                try
                {
                    while (!token.IsCancellationRequested)
                    {
                        var result = await _device!.ReadAsync();
                        // Empty when Disconnect has already cleared the parser.
                        var payload =  _packetParsing?.Payload(result.Data) ?? Array.Empty<byte>();

                        // Called once per report, even when the payload is empty.
                        Read(payload);
                    }
                }
                catch (OperationCanceledException operationCanceledEx)
                {
                    // A cancellation ends the loop quietly, without an error event or a
                    // Disconnect.
                    Debug.WriteLine($"[OperationCanceledException] USBConnect.USBListening, USB listening stop");
                    Debug.WriteLine($"    > Exception Message: {operationCanceledEx.Message}");
                }
                catch (System.IO.IOException ioEx)
                {
                    Debug.WriteLine($"[IOException] USBConnect.USBListening, Device disconnected");
                    Debug.WriteLine($"    > Exception Message: {ioEx.Message}");

                    // A read ended by a user-requested Disconnect, which cancels the token
                    // before closing the device, is neither an error nor a second Disconnect.
                    if (token.IsCancellationRequested) return;

                    OnErrorInvoke(ErrorCode.USB.ReadFailed);
                    // Only disconnects on IOException while connected; the returned task is not
                    // awaited.
                    if(IsConnected) Disconnect();
                }
                catch (Exception ex)
                {
                    Debug.WriteLine($"[Exception] {nameof(USBConnect)}.{nameof(USBListening)}, Message: {ex.Message}");

                    // Any other listener failure ends the loop, so it disconnects too rather than
                    // leave IsConnected true with nothing reading.
                    OnErrorInvoke(ErrorCode.General.Unknown);
                    if(IsConnected) Disconnect();
                }
            }, token);
        }
        #endregion
    }
}

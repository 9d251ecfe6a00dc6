using DeviceCommToolkit.WPF.Commons;
using DeviceCommToolkit.WPF.Services.DeviceConnection.BLE;
using DeviceCommToolkit.WPF.Services.DeviceConnection.USB;
using DeviceCommToolkit.WPF.Models;
using DeviceCommToolkit.WPF.Services.Packet;
using System;
using System.Diagnostics;
using System.Linq;

namespace DeviceCommToolkit.WPF.Services.DeviceConnection
{
    /// <summary>
    /// Provides services for managing device communication over USB or Bluetooth (BLE) mediums.
    /// </summary>
    /// <remarks>
    /// The class implements an abstraction layer for connecting, disconnecting, sending, and receiving 
    /// data to and from various devices. It determines the connection type based on the device type 
    /// specified during instantiation and handles events for connection state changes, data transmission, 
    /// and errors.
    /// </remarks>
    public class DeviceConnectServices
    {
        public event Action<bool>? OnConnect;
        public event Action<bool>? OnDisconnect;
        public event Action<byte[]>? OnRead;
        public event Action<int>? OnError;

        /// <summary>
        /// Initializes an instance of the <see cref="DeviceConnectServices"/> class with the specified device type.
        /// </summary>
        /// <param name="deviceType">The type of device for which the connection will be established. This value is used to configure the device-specific communication medium.</param>
        public DeviceConnectServices(uint deviceType)
        {
            // Chooses both the transport and the ConnectInfo that the Connect overloads build.
            _deviceType = deviceType;

            // Every chip type listed here must also be handled in PacketParsing, or sends and
            // receives turn into empty arrays.
            switch (_deviceType)
            {
                case DeviceType.USB.WBPO32G:
                case DeviceType.USB.HT42B564:
                case DeviceType.USB.PF200:
                case DeviceType.USB.PF200BTC:
                case DeviceType.USB.PF200BT:
                    _deviceConnect = new USBConnect();
                    break;

                case DeviceType.BLE.WBPO32G:
                    _deviceConnect = new BLEConnect();
                    break;

                // Unknown types leave _deviceConnect null, which makes Connect and Disconnect do
                // nothing and Send throw.
                default:
                    break;
            }
        }


        /// <summary>
        /// Connects to a device asynchronously using the specified product and vendor identifiers.
        /// This method establishes a USB connection with the device and registers event handlers
        /// for connection, disconnection, data receipt, and errors.
        /// </summary>
        /// <param name="productId">The unique identifier for the product of the device to connect to.</param>
        /// <param name="vendorId">The unique identifier for the vendor of the device to connect to.</param>
        public async void Connect(uint productId, uint vendorId)
        {
            if (_deviceConnect == null) return;

            // Subscribe before connecting so that connect events raised during Connect are not
            // missed. Each handler is removed first, so connecting again without disconnecting
            // still delivers each event once.
            _deviceConnect.OnConnect -= OnConnectInternal;
            _deviceConnect.OnDisconnect -= OnDisconnectInternal;
            _deviceConnect.OnRead -= OnReadInternal;
            _deviceConnect.OnError -= OnErrorInternal;
            _deviceConnect.OnConnect += OnConnectInternal;
            _deviceConnect.OnDisconnect += OnDisconnectInternal;
            _deviceConnect.OnRead += OnReadInternal;
            _deviceConnect.OnError += OnErrorInternal;

            // Being async void, the caller cannot await this method and any exception goes to the
            // synchronization context. The result of Connect is not returned.
            await _deviceConnect.Connect(ConnectInfo.USB(_deviceType, productId, vendorId));
        }


        /// <summary>
        /// Used for BLE by device name; it also subscribes to the scan and pair events, which are
        /// only logged.
        /// </summary>
        public async void Connect(string deviceName)
        {
            if (_deviceConnect == null) return;

            _deviceConnect.OnConnect -= OnConnectInternal;
            _deviceConnect.OnDisconnect -= OnDisconnectInternal;
            _deviceConnect.OnRead -= OnReadInternal;
            _deviceConnect.OnError -= OnErrorInternal;
            _deviceConnect.OnScan -= OnScan;
            _deviceConnect.OnPair -= OnPair;
            _deviceConnect.OnConnect += OnConnectInternal;
            _deviceConnect.OnDisconnect += OnDisconnectInternal;
            _deviceConnect.OnRead += OnReadInternal;
            _deviceConnect.OnError += OnErrorInternal;
            _deviceConnect.OnScan += OnScan;
            _deviceConnect.OnPair += OnPair;

            // The boolean result is discarded, so success or failure is reported only through the
            // events.
            await _deviceConnect.Connect(ConnectInfo.BLE(_deviceType, deviceName));
        }


        /// <summary>
        /// Disconnects from the currently connected device and removes event handlers
        /// associated with connection, disconnection, data reception, and error handling.
        /// </summary>
        /// <remarks>
        /// This method asynchronously ensures that the application properly releases resources
        /// and stops listening to events from the disconnected device.
        /// </remarks>
        public async void Disconnect()
        {
            if (_deviceConnect == null) return;

            // Handlers are removed only after the disconnect completes, so its disconnect events
            // still reach subscribers.
            await _deviceConnect.Disconnect();

            _deviceConnect.OnConnect -= OnConnectInternal;
            _deviceConnect.OnDisconnect -= OnDisconnectInternal;
            _deviceConnect.OnRead -= OnReadInternal;
            _deviceConnect.OnError -= OnErrorInternal;
            _deviceConnect.OnScan -= OnScan;
            _deviceConnect.OnPair -= OnPair;
        }


        /// <summary>
        /// Transmits a data buffer to the connected device via the underlying connection medium.
        /// </summary>
        /// <param name="buffer">The data buffer to send to the device. This buffer represents the raw data to be transmitted.</param>
        public void Send(byte[] buffer)
        {
            // Has no null guard, unlike Connect and Disconnect.
            _deviceConnect.Send(buffer);
        }



        /// <summary>
        /// Handles the custom connect event and triggers a new event or action
        /// with the appropriate status of the connection.
        /// </summary>
        /// <param name="isConnected">
        /// A boolean flag indicating whether the device is currently connected.
        /// True if the device is connected, False if disconnected.
        /// </param>
        private void OnConnectInternal(bool isConnected)
        {
            OnConnect?.Invoke(isConnected);
        }


        /// <summary>
        /// Handles the event triggered when the device disconnects.
        /// Invokes the OnDisconnect event with the appropriate parameter.
        /// </summary>
        /// <param name="isDisconnected">
        /// A boolean value that indicates whether the device has been disconnected.
        /// </param>
        private void OnDisconnectInternal(bool isDisconnected)
        {
            OnDisconnect?.Invoke(isDisconnected);
        }

        /// <summary>
        /// Handles the data buffer received from the device and forwards it
        /// through the OnRead event.
        /// </summary>
        /// <param name="buffer">
        /// The byte array containing the data received from the device.
        /// </param>
        private void OnReadInternal(byte[] buffer)
        {
            OnRead?.Invoke(buffer);
        }


        /// <summary>
        /// Handles internal errors and triggers the appropriate event based on the received error code.
        /// </summary>
        /// <param name="errorCode">
        /// An integer representing the specific error code. This indicates the type of error that occurred.
        /// </param>
        private void OnErrorInternal(int errorCode)
        {
            OnError?.Invoke(errorCode);
        }

        private void OnScan(bool status)
        {
            Debug.WriteLine($"[DeviceConnect][OnScan] {status}");
        }

        private void OnPair(bool status)
        {
            Debug.WriteLine($"[DeviceConnect][OnPair] {status}");
        }

        private BaseDeviceConnect? _deviceConnect;
        private uint _deviceType;
    }
}

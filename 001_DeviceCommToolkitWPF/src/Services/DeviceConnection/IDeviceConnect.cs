using DeviceCommToolkit.WPF.Exceptions;
using DeviceCommToolkit.WPF.Models;
using DeviceCommToolkit.WPF.Services.Packet;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

namespace DeviceCommToolkit.WPF.Services.DeviceConnection
{
    /// <summary>
    /// Provides a unified interface for managing device connections over various communication mediums, 
    /// such as USB and Bluetooth. This interface defines core functionalities including connection management, 
    /// data transfer, and connection state monitoring.
    /// </summary>
    public interface IDeviceConnect
    {
        /// <summary>
        /// Events are raised through the On*Invoke methods, so code outside the implementing class
        /// can trigger notifications.
        /// </summary>
        public event Action<bool> OnConnect;
        public event Action<bool> OnDisconnect;
        public event Action<byte[]> OnRead;
        public event Action<int> OnError;
        public event Action<bool> OnScan;
        public event Action<bool> OnPair;

        bool IsConnected { get; }

        /// <summary>
        /// Connect returns false rather than a ConnectInfo, so callers read ConnectInfo afterwards to
        /// see what was connected.
        /// </summary>
        public ConnectInfo ConnectInfo { get; }

        /// <summary>
        /// Asynchronously establishes a connection with the device using the specified connection parameters.
        /// </summary>
        /// <param name="connectInfo">The connection information, detailing the communication parameters and device specifics.</param>
        /// <returns>A boolean value indicating whether the connection was successfully established.</returns>
        /// <remarks>
        /// This method handles the initialization of the connection process, ensuring compatibility with 
        /// the device type and medium (USB, BLE, etc.). It abstracts away specific medium requirements and 
        /// manages connection validation and setup.
        /// </remarks>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="connectInfo"/> is <c>null</c>.</exception>
        /// <exception cref="NotSupportedException">Thrown when the specified medium is not supported for the current device type.</exception>
        public Task<bool> Connect(ConnectInfo connectInfo);

        /// <summary>
        /// Disconnects the currently connected device asynchronously.
        /// </summary>
        /// <returns>
        /// A boolean value indicating whether the device has been successfully disconnected.
        /// </returns>
        public Task<bool> Disconnect();

        /// <summary>
        /// Sends the specified data buffer to the device.
        /// The data will be packetized according to the device's specific packet format.
        /// </summary>
        /// <param name="buffer">The data to be sent. This array represents the payload in its raw form.</param>
        public void Send(byte[] buffer);

        /// <summary>
        /// Triggers the read event with the provided data buffer.
        /// </summary>
        /// <param name="buffer">The received data to pass to the read event subscribers.</param>
        public void Read(byte[] buffer);

        /// <summary>
        /// Triggers the connection-related event indicating the connection status.
        /// </summary>
        /// <param name="isConnected">
        /// A value indicating whether the device is connected (<c>true</c>) or disconnected (<c>false</c>).
        /// </param>
        /// <remarks>
        /// This method raises the connection event to notify subscribed handlers of connection status updates.
        /// Can be used to trigger actions based on the connection state of the device.
        /// </remarks>
        public void OnConnectInvoke(bool isConnected);

        /// <summary>
        /// Triggers the disconnection-related event indicating the disconnection status.
        /// </summary>
        /// <param name="isDisconnected">
        /// A value indicating whether the device has been disconnected (<c>true</c>) or remains connected (<c>false</c>).
        /// </param>
        /// <remarks>
        /// This method raises the disconnection event to notify subscribed handlers of connection status updates.
        /// Can be used to trigger actions based on the disconnect state of the device.
        /// </remarks>
        public void OnDisconnectInvoke(bool isDisconnected);

        /// <summary>
        /// Triggers the error event with the specified error code.
        /// </summary>
        /// <param name="errorCode">
        /// The error code to signal, representing the nature of the error that occurred.
        /// </param>
        public void OnErrorInvoke(int errorCode);

        /// <summary>
        /// Triggers the scan-related event, notifying subscribers of the current scan state.
        /// </summary>
        /// <param name="status">
        /// A boolean value indicating the scan state.
        /// True typically indicates that the scan has been started or is in progress,
        /// and False indicates that the scan has stopped or completed.
        /// </param>
        public void OnScanInvoke(bool status);

        /// <summary>
        /// Triggers the pair-related event, notifying subscribers of the current pairing status.
        /// </summary>
        /// <param name="status">
        /// A boolean value indicating the pairing state.
        /// True typically indicates that the pairing process has been started or is in progress,
        /// and False indicates that the pairing process has stopped or completed.
        /// </param>
        public void OnPairInvoke(bool status);
    }

    /// <summary>
    /// Represents the base class for device connection implementations.
    /// Manages connection information, device-specific packet parsing, and timeout behavior.
    /// </summary>
    public abstract class BaseDeviceConnect : IDeviceConnect
    {
        public event Action<bool>? OnConnect;
        public event Action<bool>? OnDisconnect;
        public event Action<byte[]>? OnRead;
        public event Action<int>? OnError;
        public event Action<bool>? OnScan;
        public event Action<bool>? OnPair;

        /// <summary>
        /// Only derived connection classes can change this value.
        /// </summary>
        public bool IsConnected { get; protected set; } = false;
        public ConnectInfo? ConnectInfo { get => _connectInfo; }

        public BaseDeviceConnect()
        {
            // The timer is created stopped and only runs after TimerStart.
            _timeoutTimer = new Timer(_timeoutMilliseconds);
            _timeoutTimer.Elapsed += OnTimeout;
            // Fires once per start; a repeating timeout needs TimerStart or TimerReset to be
            // called again.
            _timeoutTimer.AutoReset = false;
        }



        /// <summary>
        /// Establishes a connection to a device using the specified connection parameters.
        /// </summary>
        /// <param name="connectInfo">
        /// The connection details, including device type, medium, and any additional settings needed to establish the connection.
        /// </param>
        /// <returns>
        /// A value indicating whether the connection was successfully established.
        /// </returns>
        public abstract Task<bool> Connect(ConnectInfo connectInfo);


        /// <summary>
        /// Asynchronously disconnects from the currently connected device, releasing any resources
        /// associated with the current connection.
        /// </summary>
        /// <returns>
        /// A boolean value indicating whether the device was successfully disconnected.
        /// </returns>
        public abstract Task<bool> Disconnect();


        /// <summary>
        /// Sends the specified data buffer to the device.
        /// The data will be packetized according to the device's specific packet format.
        /// </summary>
        /// <param name="buffer">The data to be sent. This array represents the payload in its raw form.</param>
        public abstract void Send(byte[] buffer);


        /// <summary>
        /// Triggers the read event with the provided data buffer.
        /// </summary>
        /// <param name="buffer">The received data to pass to the read event subscribers.</param>
        public void Read(byte[] buffer)
        {
            try
            {
                // A null buffer is logged and dropped; it does not reach subscribers and the
                // exception does not escape to the caller.
                if (buffer == null)
                    throw new ArgumentNullException(nameof(buffer), "Buffer cannot be null.");

                // Exceptions thrown by subscribers are also caught and logged by the catch below.
                OnRead?.Invoke(buffer);
            }
            catch (Exception ex)
            {
                // Only the message is logged, and the stack trace is lost.
                Debug.WriteLine($"[Exception] {this.GetType().Name}.{MethodInfo.GetCurrentMethod()?.Name}, Message: {ex.Message}");
            }
        }


        /// <summary>
        /// Triggers the connection-related event indicating the connection status.
        /// </summary>
        /// <param name="isConnected">
        /// A value indicating whether the device is connected (<c>true</c>) or disconnected (<c>false</c>).
        /// </param>
        /// <remarks>
        /// This method raises the connection event to notify subscribed handlers of connection status updates.
        /// Can be used to trigger actions based on the connection state of the device.
        /// </remarks>
        public void OnConnectInvoke(bool isConnected)
        {
            OnConnect?.Invoke(isConnected);
        }

        /// <summary>
        /// Triggers the disconnection-related event indicating the disconnection status.
        /// </summary>
        /// <param name="isDisconnected">
        /// A value indicating whether the device has been disconnected (<c>true</c>) or remains connected (<c>false</c>).
        /// </param>
        /// <remarks>
        /// This method raises the disconnection event to notify subscribed handlers of connection status updates.
        /// Can be used to trigger actions based on the disconnect state of the device.
        /// </remarks>
        public void OnDisconnectInvoke(bool isDisconnected)
        {
            OnDisconnect?.Invoke(isDisconnected);
        }

        /// <summary>
        /// Triggers the error event with the specified error code.
        /// </summary>
        /// <param name="errorCode">
        /// The error code to signal, representing the nature of the error that occurred.
        /// </param>
        public void OnErrorInvoke(int errorCode)
        {
            OnError?.Invoke(errorCode);
        }


        /// <summary>
        /// Triggers the scan-related event, notifying subscribers of the current scan state.
        /// </summary>
        /// <param name="status">
        /// A boolean value indicating the scan state.
        /// True typically indicates that the scan has been started or is in progress,
        /// and False indicates that the scan has stopped or completed.
        /// </param>
        public void OnScanInvoke(bool status)
        {
            OnScan?.Invoke(status);
        }


        /// <summary>
        /// Triggers the pair-related event, notifying subscribers of the current pairing status.
        /// </summary>
        /// <param name="status">
        /// A boolean value indicating the pairing state.
        /// True typically indicates that the pairing process has been started or is in progress,
        /// and False indicates that the pairing process has stopped or completed.
        /// </param>
        public void OnPairInvoke(bool status)
        {
            OnPair?.Invoke(status);
        }

        /// <summary>
        /// Starts the timeout timer. If the timer is already running, it stops the current timer and restarts it.
        /// </summary>
        protected void TimerStart()
        {
            // Stopping first restarts the full interval instead of keeping any elapsed time.
            TimerStop();

            _timeoutTimer.Start();
        }

        /// <summary>
        /// Stops the timeout timer if it is running.
        /// </summary>
        protected void TimerStop()
        {
            if (_timeoutTimer.Enabled)
            {
                _timeoutTimer.Stop();
            }
        }

        /// <summary>
        /// Resets the timeout timer, stopping and clearing any previously active timer,
        /// and starting a new one.
        /// </summary>
        protected void TimerReset()
        {
            TimerStop();
            // TimerStart already stops the timer, so this behaves the same as TimerStart.
            TimerStart();
        }


        /// <summary>
        /// Handles the timeout event for the internal timer.
        /// </summary>
        /// <param name="sender">
        /// The source of the event, typically the timer instance.
        /// </param>
        /// <param name="e">
        /// An object containing event data, such as the time the timeout occurred.
        /// </param>
        private void OnTimeout(object? sender, ElapsedEventArgs e)
        {
            // Runs on a thread-pool thread of System.Timers.Timer, not the UI thread, so OnError
            // handlers that touch the UI must marshal themselves. A timeout is reported only as
            // error code 101006.
            OnErrorInvoke(ErrorCode.General.ConnectTimeout);
        }


        protected ConnectInfo? _connectInfo;
        /// <summary>
        /// Represents the packet parsing component within a device connection implementation. 
        /// Used for encapsulating and extracting payloads based on device-specific formats.
        /// </summary>
        internal PacketParsing? _packetParsing;
        /// <summary>
        /// 10 seconds, fixed at construction; there is no setter.
        /// </summary>
        private readonly double _timeoutMilliseconds = 10000;
        /// <summary>
        /// Shared by every Timer* method in one instance, so only one timeout can be pending at a
        /// time.
        /// </summary>
        private Timer _timeoutTimer;
    }
}

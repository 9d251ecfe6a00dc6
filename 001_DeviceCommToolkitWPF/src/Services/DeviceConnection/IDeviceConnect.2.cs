using DeviceCommToolkit.WPF.Models;

namespace DeviceCommToolkit.WPF.Services.DeviceConnection
{
    /// <summary>
    /// Connect returns false rather than a ConnectInfo, so callers read ConnectInfo afterwards to
    /// see what was connected.
    /// </summary>
    public interface IDeviceConnect
    {
        bool IsConnected { get; }

        public ConnectInfo ConnectInfo { get; }

        public Task<bool> Connect(ConnectInfo connectInfo);

        public Task<bool> Disconnect();

        // Events
        event Action<bool> OnConnect;
        event Action<bool> OnDisconnect;
        /// <summary>
        /// OnRead delivers received bytes as events; Read takes a caller buffer instead, so an
        /// implementation may use either path.
        /// </summary>
        event Action<byte[]> OnRead;

        void Send(byte[] buffer);
        void Read(byte[] buffer);
    }
}

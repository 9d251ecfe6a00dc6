// Stand-in for the Device.Net package (not served here): the factory that lists and opens devices.
namespace Device.Net
{
    /// <summary>
    /// Lists the connected devices that match its filter and hands out a device for one of them.
    /// </summary>
    public interface IDeviceFactory
    {
        Task<IEnumerable<ConnectedDeviceDefinition>> GetConnectedDeviceDefinitionsAsync();

        /// <summary>
        /// The device is returned unopened; USBConnect casts it to HidDevice and initializes it.
        /// </summary>
        Task<IDevice> GetDeviceAsync(ConnectedDeviceDefinition connectedDeviceDefinition);
    }
}

// Stand-in for the Device.Net package (not served here): the device that a factory hands out.
namespace Device.Net
{
    /// <summary>
    /// What IDeviceFactory.GetDeviceAsync returns; for HID devices it is a Hid.Net.HidDevice.
    /// </summary>
    public interface IDevice
    {
    }
}

// Stand-in for the Device.Net package (not served here): one connected device found by a factory.
using Hid.Net;

namespace Device.Net
{
    /// <summary>
    /// A device seen at enumeration; GetDeviceAsync opens it as a HidDevice.
    /// </summary>
    public class ConnectedDeviceDefinition
    {
        internal ConnectedDeviceDefinition(IHidReports reports)
        {
            Reports = reports;
        }

        /// <summary>
        /// The report channel of this device, a real HID device or the PF200 stand-in, not yet open.
        /// </summary>
        internal IHidReports Reports { get; }
    }
}

/*
 * Holds a device name, fixed at initialisation, and a settable numeric device type.
 */
namespace PelraRen.WPF.Models.Shared
{
    public class BleDevice
    {
        public required string DeviceName { get; init; }
        public uint DeviceType { get; set; }
    }
}

/*
 * Identifies a USB device by vendor ID, product ID and a required name, plus a numeric device
 * type.
 */
namespace PelraRen.WPF.Models.Shared
{
    public class UsbDevice
    {
        public uint VendorId { get; init; }
        public uint ProductId { get; init; }
        public required string DeviceName { get; init; }
        public uint DeviceType { get; set; }
    }
}

/*
 * Describes which device to connect to and cannot be changed after creation. It is built only
 * through the USB or BLE factories, so each kind fills just its own fields.
 */
namespace DeviceCommToolkit.WPF.Models
{
    public class ConnectInfo
    {
        // supply select device
        public uint DeviceType { get; }
        public uint? VendorId { get; }

        public uint? ProductId { get; }

        public string? DeviceName { get; }

        /// <summary>
        /// Takes productId before vendorId, and the USB factory keeps that order. Callers must pass
        /// the product ID first.
        /// </summary>
        private ConnectInfo(uint deviceType, uint? productId, uint? vendorId, string? deviceName)
        {
            DeviceType = deviceType;
            ProductId = productId;
            VendorId = vendorId;
            DeviceName = deviceName;
        }

        public static ConnectInfo USB(uint deviceType, uint productId, uint vendorId)
            => new ConnectInfo(deviceType, productId, vendorId, null);

        /// <summary>
        /// VendorId and ProductId stay null for BLE, and DeviceName stays null for USB.
        /// </summary>
        public static ConnectInfo BLE(uint deviceType, string deviceName)
            => new ConnectInfo(deviceType, null, null, deviceName);
    }
}

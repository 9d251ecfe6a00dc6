// Stand-in for the Device.Net package (not served here): the device filter that USBConnect builds.
namespace Device.Net
{
    /// <summary>
    /// Picks devices by vendor and product id; a null id matches any device.
    /// </summary>
    public class FilterDeviceDefinition
    {
        public FilterDeviceDefinition(uint? vendorId, uint? productId)
        {
            VendorId = vendorId;
            ProductId = productId;
        }

        public uint? VendorId { get; }

        public uint? ProductId { get; }
    }
}

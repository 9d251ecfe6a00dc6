using PelraRen.WPF.Models.Shared;

namespace PelraRen.WPF.Commons;

public static class DeviceList
{
    /// <summary>
    /// Entries are matched by vendor and product id; the device type is a separate code carried
    /// alongside each model.
    /// </summary>
    public static readonly List<UsbDevice> Usb = 
    [
        new UsbDevice { VendorId = 0x4B4, ProductId = 0x5500, DeviceName = "PF200", DeviceType = 0x4020 },
        new UsbDevice { VendorId = 0x67B, ProductId = 0x2352, DeviceName = "PF200BTC", DeviceType = 0x4022 }
    ];

    /// <summary>
    /// Empty, so no Bluetooth device is ever matched from this list.
    /// </summary>
    public static readonly List<BleDevice> BLE = [];
}

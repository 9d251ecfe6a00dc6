/*
 * Lists the devices the app recognises: USB entries are told apart by their vendor and product ID
 * pair, and the BLE list holds no entries.
 */
using DeviceCommToolkit.WPF.Commons;
using PelraRen.WPF.Models.Shared;

namespace PelraRen.WPF.Commons;

public static class DeviceList
{
    public static readonly List<UsbDevice> Usb = 
    [
        new UsbDevice { VendorId = 0x4B4, ProductId = 0x5500, DeviceName = "PF200", DeviceType = DeviceType.USB.PF200 },
        new UsbDevice { VendorId = 0x67B, ProductId = 0x2352, DeviceName = "PF200BTC", DeviceType = DeviceType.USB.PF200BTC }
    ];

    public static readonly List<BleDevice> BLE = [];
}

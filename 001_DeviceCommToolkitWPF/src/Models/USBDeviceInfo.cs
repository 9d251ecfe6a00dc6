/*
 * Declares a USB device model class that holds no data.
 */
namespace DeviceCommToolkit.WPF.Models
{
    public class USBDeviceInfo
    {
    }
}

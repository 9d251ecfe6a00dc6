using System.Linq;

namespace DeviceCommToolkit.WPF.Models
{
    /// <summary>
    /// BluetoothAddressStr assumes the 48-bit address sits in the low six bytes of the ulong.
    /// </summary>
    public class BLEDeviceInfo
    {
        public string? Name { get; set; }
        public string? Id { get; set; }  // Store Device ID
        public ulong BluetoothAddress { get; set; }  // Store Bluetooth Address
        /// <summary>
        /// Example: 0x0000A1B2C3D4E5F6 becomes "A1:B2:C3:D4:E5:F6"; GetBytes is little-endian on
        /// Windows, so Reverse puts the high byte first before Skip drops the two zero bytes.
        /// </summary>
        public string BluetoothAddressStr => string.Join(":",
            BitConverter.GetBytes(BluetoothAddress) // Convert ulong to byte[8]
                .Reverse() // Reverse to make it MSB-first
                .Skip(2) // Skip top 2 bytes (real address is 6 bytes)
                .Select(b => b.ToString("X2")) // Convert each byte to hex
        );
        public bool IsPaired { get; set; }  // Pairing status
        public DateTime LastSeen { get; set; }
    }
}

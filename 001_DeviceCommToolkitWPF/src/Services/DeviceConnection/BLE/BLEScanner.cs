/*
 * Finds nearby named BLE devices from active-scan advertisements and keeps them in a list that the
 * UI can bind to. Each advertisement is resolved to a device object, then added to or refreshed in
 * the list on the WPF dispatcher before the event is raised. A loop started by the constructor
 * drops stale entries every ten seconds.
 */
using DeviceCommToolkit.WPF.Models;
using System.Collections.ObjectModel;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;

namespace DeviceCommToolkit.WPF.Services.DeviceConnection.BLE
{
    public class BLEScanner
    {
        private BluetoothLEAdvertisementWatcher _advertisementWatcher;

        public ObservableCollection<BLEDeviceInfo> DiscoveredDevices { get; } = new ObservableCollection<BLEDeviceInfo>();

        // Event to notify UI automatically
        public event Action<ObservableCollection<BLEDeviceInfo>> OnDiscoveredDevices;

        /// <summary>
        /// An entry older than this is removed. Because the check runs every 10 s, a device can
        /// stay listed for up to about 20 s after its last advertisement.
        /// </summary>
        private readonly TimeSpan _deviceExpirationTime = TimeSpan.FromSeconds(10);

        /// <summary>
        /// filterName is matched as a case-sensitive substring of the advertised name. A null
        /// filterName disables filtering.
        /// </summary>
        public BLEScanner(string filterName)
        {
            _advertisementWatcher = new BluetoothLEAdvertisementWatcher()
            {
                ScanningMode = BluetoothLEScanningMode.Active
            };

            // Runs for every advertisement. Since it is async, several handlers can be in flight
            // at once, and list changes are safe only because they are marshaled onto the
            // dispatcher.
            _advertisementWatcher.Received += async (watcher, eventArgs) =>
            {
                ulong bluetoothAddress = eventArgs.BluetoothAddress;
                string deviceName = eventArgs.Advertisement.LocalName; // Get device name

                // Ignore unnamed devices
                if (string.IsNullOrWhiteSpace(deviceName))
                    return;

                // Filter devices if filterName is provided
                if (filterName is not null && !deviceName.Contains(filterName))
                    return;

                // A null result means no device object could be created for this address, so the
                // advertisement is dropped. The object is released once its details are read.
                using BluetoothLEDevice? device = await BluetoothLEDevice.FromBluetoothAddressAsync(bluetoothAddress);
                if (device == null)
                    return;

                // Update existing device or add new device
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // Matching by address means repeated advertisements from one device update a
                    // single entry instead of adding duplicates.
                    var existingDevice = DiscoveredDevices.FirstOrDefault(d => d.BluetoothAddress == bluetoothAddress);
                    if (existingDevice == null)
                    {
                        // Name, ID and pairing state are captured only when a device is first
                        // seen. Later advertisements refresh LastSeen alone.
                        DiscoveredDevices.Add(new BLEDeviceInfo
                        {
                            Name = deviceName,
                            Id = device.DeviceInformation.Id, // Store Device ID
                            BluetoothAddress = bluetoothAddress, // Store Bluetooth Address
                            IsPaired = device.DeviceInformation.Pairing.IsPaired,
                            LastSeen = DateTime.UtcNow
                        });
                    }
                    else
                    {
                        // Update last seen time to now
                        existingDevice.LastSeen = DateTime.UtcNow;
                    }

                    // Notify UI about updates
                    OnDiscoveredDevices?.Invoke(DiscoveredDevices);
                });
            };

            StartCleanupTask();
        }

        /// <summary>
        /// Construction only wires up the handler and starts cleanup, so scanning must be started
        /// explicitly.
        /// </summary>
        public void StartScanning() => _advertisementWatcher.Start();
        public void StopScanning() => _advertisementWatcher.Stop();

        /// <summary>
        /// The method is async void so the constructor can start it without awaiting. The loop
        /// never exits and keeps running even while scanning is stopped.
        /// </summary>
        private async void StartCleanupTask()
        {
            while (true)
            {
                await Task.Delay(TimeSpan.FromSeconds(10));

                var expiredDevices = DiscoveredDevices.Where(d => DateTime.UtcNow - d.LastSeen > _deviceExpirationTime).ToList();
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    foreach (var device in expiredDevices)
                    {
                        DiscoveredDevices.Remove(device);
                    }
                    // The event fires only when entries were removed, so quiet periods cause no UI
                    // updates.
                    if (expiredDevices.Count > 0)
                        OnDiscoveredDevices?.Invoke(DiscoveredDevices);
                });
            }
        }
    }
}

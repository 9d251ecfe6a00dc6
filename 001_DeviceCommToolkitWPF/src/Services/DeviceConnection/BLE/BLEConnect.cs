/*
 * Connects to a Bluetooth LE device that the user picks from a scan window, pairs it if needed,
 * and binds the GATT characteristics used for traffic. Connect runs the whole flow: it stores the
 * connection info, builds a PacketParsing for the device type, and waits for the scan view to
 * close. It then opens the chosen device, pairs it, and for WBPO32G subscribes to the notify
 * characteristic and records the write characteristic in _characteristics. Send splits data into
 * MTU-sized chunks, frames each through the parser and writes it, while NotifyValueChanged
 * unframes incoming notifications and passes them to Read. Connect must succeed before Send or
 * Disconnect, and Disconnect undoes the subscription and releases the device handle.
 */
using Windows.Devices.Enumeration;
using Windows.Devices.Bluetooth;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Certificates;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using DeviceCommToolkit.WPF.Commons;
using DeviceCommToolkit.WPF.Models;
using DeviceCommToolkit.WPF.Exceptions;
using DeviceCommToolkit.WPF.Services.Packet;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using DeviceCommToolkit.WPF.Views;
using System.Collections.ObjectModel;
using DeviceCommToolkit.WPF.ViewModels;
using System.Runtime.InteropServices;
using System;

namespace DeviceCommToolkit.WPF.Services.DeviceConnection.BLE
{
    public class BLEConnect : BaseDeviceConnect
    {
        /// <summary>
        /// Non-null means a connection is held; Connect refuses to run while it is set, and every
        /// failure path except that refusal resets it to null.
        /// </summary>
        BluetoothLEDevice? _device = null;
        BLEScanViewModel _bleScanViewModel;
        BLEScanView _bleScanView;
        BLEScanner _scanner;

        /// <summary>
        /// Keyed by characteristic UUID; Disconnect sets entries to null instead of removing them,
        /// so readers use GetValueOrDefault or null-forgiving access.
        /// </summary>
        readonly Dictionary<Guid, GattCharacteristic?> _characteristics = [];
        /// <summary>
        /// Payload bytes per chunk in Send, before framing; static, so shared by every instance.
        /// For example, a 45-byte buffer goes out as chunks of 20, 20 and 5.
        /// </summary>
        static int MTU { get; set; } = 20;

        public BLEConnect() { }

        override public async Task<bool> Connect(ConnectInfo connectInfo)
        {
            try
            {
                Debug.WriteLine($"[Log] {nameof(BLEConnect)}.{nameof(Connect)}, Connecting");
                TimerStart();

                // Checked before _connectInfo and _packetParsing are overwritten, so a live
                // connection keeps its own info and parser.
                if (_device != null) throw new ConnectionException(ErrorCode.General.AlreadyConnected, "BLEConnect.Connect, `_device` is not null, Please disconnect first");

                _connectInfo = connectInfo;
                // The same parser instance frames outgoing chunks in Send and unframes
                // notifications in NotifyValueChanged.
                _packetParsing = new PacketParsing(_connectInfo!.DeviceType);

                // The timer is paused while the scan window is open, because that wait lasts as
                // long as the user keeps the window up.
                TimerStop();
                OnScanInvoke(true);
                // Scan returns null when the window is closed with nothing selected, which leads
                // to the NoDeviceSelected error below.
                BLEDeviceInfo? bleDeviceInfo = await Scan(_connectInfo!.DeviceName!);
                TimerStart();
                OnScanInvoke(false);

                if (bleDeviceInfo == null) throw new ConnectionException(ErrorCode.BLE.NoDeviceSelected, "BLEConnect.Connect, No device selected");
                
                Debug.WriteLine($"[Log] {nameof(BLEConnect)}.{nameof(Connect)}, Device: {bleDeviceInfo.Id}");
                _device = await BluetoothLEDevice.FromIdAsync(bleDeviceInfo.Id);
                if (_device == null) throw new ConnectionException(ErrorCode.BLE.DeviceNotFound, "BLEConnect.Connect, Device not found");

                // Pairing is attempted only when the device reports it is not paired; an exception
                // rethrown by Pair lands in the general catch.
                if (!_device.DeviceInformation.Pairing.IsPaired)
                {
                    Debug.WriteLine("[Log] BLEConnect.Connect, Device is not paired");
                    TimerStop();
                    OnPairInvoke(true);
                    await Pair(_device.BluetoothAddress);
                    TimerStart();
                    OnPairInvoke(false);
                }

                // Uncached makes Windows read the service list from the device rather than from
                // its cache.
                var servicesResult = await _device.GetGattServicesAsync(BluetoothCacheMode.Uncached);
                if (servicesResult.Status != GattCommunicationStatus.Success) throw new ConnectionException(ErrorCode.BLE.GattServiceNotFound, "BLEConnect.Connect, Failed to get gatt services");

                // Cleared so characteristics from an earlier connection are never reused.
                _characteristics.Clear();

                // Only this device type gets characteristics bound; any other type finishes
                // Connect with an empty map.
                if (_connectInfo!.DeviceType == DeviceType.BLE.WBPO32G)
                {
                    foreach (var service in servicesResult.Services)
                    {
                        if (service.Uuid == GattType.WBPO32G.Service.Main)
                        {
                            var characteristicsResult = await service.GetCharacteristicsAsync();
                            
                            foreach (var c in characteristicsResult.Characteristics)
                            {
                                if (c.Uuid == GattType.WBPO32G.Characteristic.Notify)
                                {
                                    _characteristics[GattType.WBPO32G.Characteristic.Notify] = c;
                                    // The handler is attached before the descriptor write turns
                                    // notifications on, so the first notification already has a
                                    // receiver.
                                    _characteristics[GattType.WBPO32G.Characteristic.Notify]!.ValueChanged += NotifyValueChanged;
                                    await _characteristics[GattType.WBPO32G.Characteristic.Notify]!.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
                                }
                                else if (c.Uuid == GattType.WBPO32G.Characteristic.Write)
                                {
                                    _characteristics[GattType.WBPO32G.Characteristic.Write] = c;
                                }
                            }
                        }
                    }

                    // Only the write characteristic is required; if the notify characteristic is
                    // absent, Connect still succeeds but nothing is received.
                    if (_characteristics.GetValueOrDefault(GattType.WBPO32G.Characteristic.Write) == null) throw new ConnectionException(ErrorCode.BLE.GattServiceNotFound, "BLEConnect.Connect, Failed to get gatt services");

                }

                Debug.WriteLine("[Log] BLEConnect.Connect, Connected");
                TimerStop();
                // Raised with true only after every step above has succeeded.
                OnConnectInvoke(true);

                return true;
            }
            catch (ConnectionException e)
            {
                // A device opened here is released, so a later Connect is not refused with 101004;
                // on 101004 itself the held device belongs to the live connection and stays.
                if (e.ErrorCode != ErrorCode.General.AlreadyConnected) { _device?.Dispose(); _device = null; }
                OnErrorInvoke(e.ErrorCode);
                TimerStop();
                OnConnectInvoke(false);
                return false;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[Exception] {nameof(BLEConnect)}.{nameof(Connect)}, Message: {ex.Message}");
                // Unlike the ConnectionException path, no error code is raised here; the failure
                // is only logged and signalled through OnConnectInvoke(false).
                _device?.Dispose();
                _device = null;
                TimerStop();
                OnConnectInvoke(false);
                return false;
            }
        }

        override public async Task<bool> Disconnect()
        {
            try
            {
                Debug.WriteLine($"[Log] BLEConnect.Disconnect, Disconnecting");

                // Thrown inside the try, so it is handled by the general catch below and
                // Disconnect returns false.
                if (_device == null) throw new ConnectionException(ErrorCode.General.NotConnected, "BLEConnect.Disconnect, `_device` is null");

                if (_connectInfo!.DeviceType == DeviceType.BLE.WBPO32G)
                {
                    if (_characteristics.GetValueOrDefault(GattType.WBPO32G.Characteristic.Notify) != null)
                    {
                        // Notifications are switched off on the device before the handler is
                        // detached.
                        await _characteristics[GattType.WBPO32G.Characteristic.Notify]!.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.None);
                        _characteristics[GattType.WBPO32G.Characteristic.Notify]!.ValueChanged -= NotifyValueChanged;
                        _characteristics[GattType.WBPO32G.Characteristic.Notify] = null;
                    }

                    // The indexer set adds the key if it is missing, so this line works even when
                    // Connect never found the write characteristic.
                    _characteristics[GattType.WBPO32G.Characteristic.Write] = null;
                }

                // The id is read before Dispose, since the handle is not used after that.
                string id = _device!.DeviceId;

                _device.Dispose();
                _device = null;

                // The device is opened once more by the saved id and that handle is disposed at
                // once; the forced collection and finalizer wait then run pending finalizers
                // before success is reported.
                BluetoothLEDevice? device = await BluetoothLEDevice.FromIdAsync(id);

                device?.Dispose();

                GC.Collect();
                GC.WaitForPendingFinalizers();

                Debug.WriteLine($"[Log] BLEConnect.Disconnect, Disconnected");
                OnDisconnectInvoke(true);
                return true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[Exception] {nameof(BLEConnect)}.{nameof(Disconnect)}, Message: {ex.Message}");
                // A device gone out of range still has its handle released, so it can be
                // connected again.
                _device?.Dispose();
                _device = null;
                OnDisconnectInvoke(false);
                return false;
            }
        }

        async private Task<BLEDeviceInfo?> Scan(string filterName)
        {
            Debug.WriteLine($"[Log] {nameof(BLEConnect)}.{nameof(Scan)}, Filter name: {filterName}");

            // A new scanner and view are built on every call. The lambda reads the
            // _bleScanViewModel field when it runs, so it uses the model created below; scanning
            // starts only after that model exists.
            _scanner = new(filterName);
            _scanner.OnDiscoveredDevices += (ObservableCollection<BLEDeviceInfo> discoveredDevices) => _bleScanViewModel.DiscoveredDevices = discoveredDevices;

            _bleScanViewModel = new();
            _bleScanView = new(_bleScanViewModel);

            _bleScanView.Show();

            // Start scan
            _scanner.StartScanning();

            // wait for close window
            await AwaitWindowCloseAsync(_bleScanView);

            _scanner.StopScanning();

            // Null unless the user selected a device before closing the window.
            return _bleScanViewModel.SelectedDevice;
        }

        /// <summary>
        /// Opens its own handle by address, which the using declaration disposes. Returns true if
        /// the device is already paired or pairing succeeds, and false if it is not found or cannot
        /// pair; exceptions are logged and rethrown.
        /// </summary>
        async private Task<bool> Pair(ulong bluetoothAddress)
        {
            try
            {
                Debug.WriteLine($"[Log] {nameof(BLEConnect)}.{nameof(Pair)}, Bluetooth address: {bluetoothAddress:X}");

                using BluetoothLEDevice? device = await BluetoothLEDevice.FromBluetoothAddressAsync(bluetoothAddress);

                if (device == null) {
                    Debug.WriteLine($"[Log] BLEConnect.Pair, Unable to find device");
                    return false;
                }

                var deviceInfo = device!.DeviceInformation;

                if (deviceInfo.Pairing.CanPair)
                {
                    // Asks for the lowest pairing protection level.
                    var result = await deviceInfo.Pairing.PairAsync(DevicePairingProtectionLevel.None);
                    return result.Status == DevicePairingResultStatus.Paired;
                }

                return deviceInfo.Pairing.IsPaired;
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[Exception] {nameof(BLEConnect)}.{nameof(Pair)}, Message: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// async void, so callers cannot await completion or see failures; any exception in the
        /// loop, or a write whose status is not Success, is reported only through
        /// OnErrorInvoke(123020), and the remaining chunks are not sent.
        /// </summary>
        public override async void Send(byte[] buffer)
        {
            try
            {
                // Read once, so the chunk size stays fixed for this buffer even if MTU changes
                // mid-send.
                int mtuSize = MTU;
                int length = buffer.Length;
                int offset = 0;

                while (offset < length)
                {
                    // Example: with length 45 and offset 40, count is Min(20, 5) = 5, the last
                    // chunk.
                    int count = Math.Min(mtuSize, length - offset);
                    byte[] chunk = buffer.Skip(offset).Take(count).ToArray();

                    // Each chunk is framed on its own, so the device receives one framed packet
                    // per chunk.
                    byte[] packet = _packetParsing.Packet(chunk);
                    
                    // WriteWithResponse waits for the device to acknowledge, so status reflects
                    // the device's reply.
                    GattCommunicationStatus status = await _characteristics[GattType.WBPO32G.Characteristic.Write]!.WriteValueAsync(packet.AsBuffer(), GattWriteOption.WriteWithResponse);
                    if (status != GattCommunicationStatus.Success) throw new CommunicationException(ErrorCode.BLE.WriteFailed, $"BLEConnect.Send, Write status {status}");

                    offset += count;

                    // A 10 ms pause follows every chunk, the last one included.
                    await Task.Delay(10);

                }

            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[Exception] {nameof(BLEConnect)}.{nameof(Send)}, Message: {ex.Message}");
                OnErrorInvoke(ErrorCode.BLE.WriteFailed);
            }
        }

        private void NotifyValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            try
            {
                // Exceptions from unframing or from Read are only logged; nothing is raised
                // through OnErrorInvoke, and later notifications are still handled.
                byte[] buffer = _packetParsing.Payload(args.CharacteristicValue.ToArray());

                Read(buffer);
                
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[Exception] {nameof(BLEConnect)}.{nameof(NotifyValueChanged)}, Message {ex.Message}");
            }
        }

        Task AwaitWindowCloseAsync(BLEScanView window)
        {
            var tcs = new TaskCompletionSource<bool>();
            // TrySetResult is used so a repeated Closed event cannot throw.
            window.Closed += (s, e) => tcs.TrySetResult(true);
            return tcs.Task;
        }

    }
}

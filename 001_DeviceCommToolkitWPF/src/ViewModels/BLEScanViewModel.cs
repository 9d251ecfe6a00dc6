/*
 * Holds the discovered BLE devices and the selected one, and its generated ConnectCommand asks the
 * view to close only once a device has been chosen.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeviceCommToolkit.WPF.Models;
using System;
using System.Collections.ObjectModel;

namespace DeviceCommToolkit.WPF.ViewModels
{
    public partial class BLEScanViewModel : ObservableObject
    {
        [ObservableProperty]
        private ObservableCollection<BLEDeviceInfo> _discoveredDevices;


        [ObservableProperty]
        private BLEDeviceInfo _selectedDevice;

        public event Action<bool>? RequestClose;

        [RelayCommand]
        private void OnConnect()
        {
            // With nothing selected, the command returns without raising RequestClose, so the
            // window stays open.
            if (_selectedDevice == null) return;
            RequestClose?.Invoke(true);
        }
    }
}

// Stand-in for the Hid.Net package (not served here): the HID device factory made from a filter.
using Device.Net;
using Hid.Net;
using Hid.Net.Pf200;

namespace Hid.Net.Windows
{
    /// <summary>
    /// Makes the HID device factory for a filter.
    /// </summary>
    public static class WindowsHidDeviceFactoryExtensions
    {
        public static IDeviceFactory CreateWindowsHidDeviceFactory(this FilterDeviceDefinition filterDeviceDefinition)
        {
            return new WindowsHidDeviceFactory(filterDeviceDefinition);
        }
    }

    /// <summary>
    /// Lists the HID devices that match the filter through HidSharp; when the environment variable
    /// PF200_STANDIN names a state file, it lists the PF200 stand-in instead, and no real device.
    /// </summary>
    internal class WindowsHidDeviceFactory : IDeviceFactory
    {
        private readonly FilterDeviceDefinition _filter;

        public WindowsHidDeviceFactory(FilterDeviceDefinition filter)
        {
            _filter = filter;
        }

        public Task<IEnumerable<ConnectedDeviceDefinition>> GetConnectedDeviceDefinitionsAsync()
        {
            string? stateFile = Environment.GetEnvironmentVariable(Pf200StandIn.Setting);
            if (!string.IsNullOrEmpty(stateFile))
            {
                bool matches = (_filter.VendorId ?? Pf200StandIn.VendorId) == Pf200StandIn.VendorId
                    && (_filter.ProductId ?? Pf200StandIn.ProductId) == Pf200StandIn.ProductId;

                IEnumerable<ConnectedDeviceDefinition> standIn = matches
                    ? [new ConnectedDeviceDefinition(new Pf200StandIn(stateFile))]
                    : [];
                return Task.FromResult(standIn);
            }

            var devices = HidSharp.DeviceList.Local
                .GetHidDevices((int?)_filter.VendorId, (int?)_filter.ProductId)
                .Select(device => new ConnectedDeviceDefinition(new HidSharpReports(device)))
                .ToList();
            return Task.FromResult<IEnumerable<ConnectedDeviceDefinition>>(devices);
        }

        public Task<IDevice> GetDeviceAsync(ConnectedDeviceDefinition connectedDeviceDefinition)
        {
            return Task.FromResult<IDevice>(new HidDevice(connectedDeviceDefinition.Reports));
        }
    }
}

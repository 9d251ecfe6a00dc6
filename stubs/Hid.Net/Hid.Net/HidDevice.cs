// Stand-in for the Hid.Net package (not served here): the HID device that USBConnect opens.
using Device.Net;

namespace Hid.Net
{
    /// <summary>
    /// One HID device: a real one through HidSharp, or the PF200 stand-in when PF200_STANDIN is set.
    /// Reads and writes whole reports, the report-ID byte first.
    /// </summary>
    public class HidDevice : IDevice
    {
        private readonly IHidReports _reports;

        internal HidDevice(IHidReports reports)
        {
            _reports = reports;
        }

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// The output report length, report-ID byte included (9 for the PF200).
        /// </summary>
        public uint WriteBufferSize => _reports.ReportLength;

        public async Task InitializeAsync()
        {
            await Task.Run(_reports.Open);
            IsInitialized = true;
        }

        public Task WriteAsync(byte[] data)
        {
            return Task.Run(() => _reports.Write(data));
        }

        /// <summary>
        /// Waits until a report arrives. Close ends a pending read with OperationCanceledException;
        /// a device that goes away ends it with IOException.
        /// </summary>
        public Task<TransferResult> ReadAsync()
        {
            return Task.Run(() => new TransferResult(_reports.Read()));
        }

        public void Close()
        {
            IsInitialized = false;
            _reports.Close();
        }
    }
}

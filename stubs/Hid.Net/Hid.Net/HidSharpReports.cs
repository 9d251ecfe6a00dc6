// Stand-in for the Hid.Net package (not served here): real HID devices, handed on to HidSharp.
using System.Diagnostics;
using HidSharp;

namespace Hid.Net
{
    /// <summary>
    /// Reports of a real HID device through a HidSharp stream.
    /// </summary>
    internal class HidSharpReports : IHidReports
    {
        private readonly HidSharp.HidDevice _device;
        private HidStream? _stream;
        private volatile bool _closed;

        public HidSharpReports(HidSharp.HidDevice device)
        {
            _device = device;
        }

        public uint ReportLength => (uint)_device.GetMaxOutputReportLength();

        public void Open()
        {
            _stream = _device.Open();
            // Reads wait for the next report however long it takes; Close ends them.
            _stream.ReadTimeout = Timeout.Infinite;
        }

        public void Write(byte[] report)
        {
            if (_stream == null)
                throw new InvalidOperationException("HID device not open");

            _stream.Write(report);
        }

        public byte[] Read()
        {
            if (_stream == null)
                throw new InvalidOperationException("HID device not open");

            try
            {
                var buffer = new byte[_device.GetMaxInputReportLength()];
                int count = _stream.Read(buffer, 0, buffer.Length);
                return buffer[..count];
            }
            catch (Exception ex) when (_closed)
            {
                throw new OperationCanceledException("HID device closed", ex);
            }
            catch (ObjectDisposedException ex)
            {
                Debug.WriteLine($"[Exception] {nameof(HidSharpReports)}.{nameof(Read)}, Message: {ex.Message}");
                throw new IOException("HID device gone", ex);
            }
        }

        public void Close()
        {
            _closed = true;
            _stream?.Close();
        }
    }
}

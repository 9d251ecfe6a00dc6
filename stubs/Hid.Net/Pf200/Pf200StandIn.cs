// The PF200 meter stand-in (replaces the meter itself, see pf200-protocol.md): a HID device that answers from its state file.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.Json;

namespace Hid.Net.Pf200
{
    /// <summary>
    /// Plays the PF200 meter behind the HID replacement: unpacks its HID reports (0x00, 0xF0 | n,
    /// n bytes, padding), gathers frames (0xAA, cmd, lenHi, lenLo, data, sum), answers each command
    /// from the state in the file that PF200_STANDIN names, and saves writes and clears back to it.
    /// </summary>
    internal class Pf200StandIn : IHidReports
    {
        public const string Setting = "PF200_STANDIN";
        public const uint VendorId = 0x04B4;
        public const uint ProductId = 0x5500;

        private const int ReportSize = 9;
        private const int MaxReportPayload = 7;
        private const byte FrameStart = 0xAA;

        private const byte ReadClock = 0x20;
        private const byte WriteClock = 0x21;
        private const byte ReadBestValue = 0x2E;
        private const byte WriteBestValue = 0x2D;
        private const byte ReadMemory = 0x2F;
        private const byte ClearMemory = 0x2C;
        private const byte NoData = 0x15;

        private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };

        private readonly string _stateFile;
        private Pf200State _state = new();
        /// <summary>
        /// When the state's clock was taken; the meter's clock runs on from there.
        /// </summary>
        private DateTime _clockTakenAt;
        private readonly List<byte> _received = [];
        private readonly BlockingCollection<byte[]> _reports = [];
        private readonly CancellationTokenSource _closed = new();

        public Pf200StandIn(string stateFile)
        {
            _stateFile = stateFile;
        }

        public uint ReportLength => ReportSize;

        public void Open()
        {
            _state = JsonSerializer.Deserialize<Pf200State>(File.ReadAllText(_stateFile), JsonOptions) ?? new Pf200State();
            _clockTakenAt = DateTime.Now;

            Debug.WriteLine($"[Log] {nameof(Pf200StandIn)}.{nameof(Open)}, State {_stateFile}, Clock {_state.Clock}, Records {_state.Records.Count}");
        }

        public void Write(byte[] report)
        {
            int count = report[1] & 0x0F;
            _received.AddRange(report.Skip(2).Take(count));

            while (TakeFrame() is byte[] frame)
            {
                Answer(frame[1], frame[4..^1]);
            }
        }

        public byte[] Read()
        {
            return _reports.Take(_closed.Token);
        }

        public void Close()
        {
            _closed.Cancel();
        }

        /// <summary>
        /// Takes the next whole frame out of the received bytes, skipping bytes before 0xAA and
        /// dropping frames whose sum is wrong; null while no whole frame is there yet.
        /// </summary>
        private byte[]? TakeFrame()
        {
            while (true)
            {
                int start = _received.IndexOf(FrameStart);
                _received.RemoveRange(0, start < 0 ? _received.Count : start);
                if (_received.Count < 4)
                    return null;

                int frameLength = ((_received[2] << 8) | _received[3]) + 5;
                if (_received.Count < frameLength)
                    return null;

                byte[] frame = _received.GetRange(0, frameLength).ToArray();
                _received.RemoveRange(0, frameLength);

                if (Sum(frame[1..^1]) == frame[^1])
                    return frame;

                Debug.WriteLine($"[Log] {nameof(Pf200StandIn)}.{nameof(TakeFrame)}, Wrong sum, frame dropped");
            }
        }

        private void Answer(byte command, byte[] data)
        {
            Debug.WriteLine($"[Log] {nameof(Pf200StandIn)}.{nameof(Answer)}, Command {command:X2}, Data {Convert.ToHexString(data)}");

            switch (command)
            {
                case ReadClock:
                    DateTime? clock = Clock();
                    // A clock never set reports six zero bytes.
                    Reply(command, clock is DateTime now
                        ? [(byte)(now.Year - 2000), (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second]
                        : new byte[6]);
                    break;

                case WriteClock:
                    _state.Clock = new DateTime(2000 + data[0], data[1], data[2], data[3], data[4], data[5]);
                    _clockTakenAt = DateTime.Now;
                    Save();
                    Reply(command, []);
                    break;

                case ReadBestValue:
                    Reply(command, [(byte)(_state.BestValue >> 8), (byte)_state.BestValue]);
                    break;

                case WriteBestValue:
                    _state.BestValue = (data[0] << 8) | data[1];
                    Save();
                    Reply(command, []);
                    break;

                case ReadMemory:
                    // An empty memory answers 0x15 with no data.
                    if (_state.Records.Count == 0)
                        Reply(NoData, []);
                    else
                        Reply(command, _state.Records.SelectMany(RecordBytes).ToArray());
                    break;

                case ClearMemory:
                    _state.Records.Clear();
                    Save();
                    Reply(command, []);
                    break;

                default:
                    Debug.WriteLine($"[Log] {nameof(Pf200StandIn)}.{nameof(Answer)}, Unknown command {command:X2}, no answer");
                    break;
            }
        }

        /// <summary>
        /// yy MM dd HH mm, PEF (2 bytes, L/min), FEV1 (2 bytes, hundredths of a litre), big-endian.
        /// </summary>
        private static byte[] RecordBytes(Pf200Record record)
        {
            int fev1 = (int)Math.Round(record.Fev1 * 100);
            return
            [
                (byte)(record.Time.Year - 2000), (byte)record.Time.Month, (byte)record.Time.Day,
                (byte)record.Time.Hour, (byte)record.Time.Minute,
                (byte)(record.Pef >> 8), (byte)record.Pef,
                (byte)(fev1 >> 8), (byte)fev1,
            ];
        }

        /// <summary>
        /// Frames the answer and queues it as reports of at most 7 bytes each for Read.
        /// </summary>
        private void Reply(byte command, byte[] data)
        {
            byte[] frame = [FrameStart, command, (byte)(data.Length >> 8), (byte)data.Length, .. data, 0];
            frame[^1] = Sum(frame[1..^1]);

            for (int offset = 0; offset < frame.Length; offset += MaxReportPayload)
            {
                int count = Math.Min(MaxReportPayload, frame.Length - offset);
                var report = new byte[ReportSize];
                report[1] = (byte)(0xF0 | count);
                Array.Copy(frame, offset, report, 2, count);
                _reports.Add(report);
            }
        }

        /// <summary>
        /// The meter's clock now, run on from the state's value; null for a clock never set.
        /// </summary>
        private DateTime? Clock()
        {
            return _state.Clock + (DateTime.Now - _clockTakenAt);
        }

        /// <summary>
        /// Writes the state back to the file, the clock as it stands now.
        /// </summary>
        private void Save()
        {
            _state.Clock = Clock();
            _clockTakenAt = DateTime.Now;
            File.WriteAllText(_stateFile, JsonSerializer.Serialize(_state, JsonOptions));
        }

        private static byte Sum(byte[] bytes)
        {
            return (byte)bytes.Sum(b => b);
        }
    }
}

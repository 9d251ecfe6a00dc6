using System.Diagnostics;
using VallerixCommand.Core.Exceptions;
using VallerixCommand.Core.Models;

namespace VallerixCommand.Core.Device.PF200
{
    /// <summary>
    /// Frames commands for the PF200 and reads its replies:
    /// 0xAA | cmd | lenHi | lenLo | data | sum, sum = (cmd + lenHi + lenLo + data) &amp; 0xFF.
    /// </summary>
    public class PF200Parsing
    {
        private const byte FrameStart = 0xAA;

        private const int ClockCode = 0x20;
        private const int BestValueCode = 0x2E;
        private const int MemoryCode = 0x2F;
        private const int RecordLength = 9;

        /// <summary>
        /// Received bytes not yet taken as a frame.
        /// </summary>
        private readonly List<byte> _received = [];

        /// <summary>
        /// Raised once for each good frame that Read completes.
        /// </summary>
        public event Action<Command>? OnParsing;

        /// <summary>
        /// Turns a command payload [cmd, data…] into a frame.
        /// </summary>
        public byte[] Packet(byte[] payload)
        {
            int length = payload.Length - 1;
            byte[] frame = [FrameStart, payload[0], (byte)(length >> 8), (byte)length, .. payload[1..], 0];
            frame[^1] = Sum(frame[1..^1]);
            return frame;
        }

        /// <summary>
        /// Takes received bytes in any split: skips bytes before 0xAA, drops a frame whose sum is
        /// wrong, and raises OnParsing for each good frame.
        /// </summary>
        public void Read(byte[] buffer)
        {
            _received.AddRange(buffer);

            while (true)
            {
                int start = _received.IndexOf(FrameStart);
                _received.RemoveRange(0, start < 0 ? _received.Count : start);
                if (_received.Count < 4)
                    return;

                int frameLength = ((_received[2] << 8) | _received[3]) + 5;
                if (_received.Count < frameLength)
                    return;

                byte[] frame = _received.GetRange(0, frameLength).ToArray();
                _received.RemoveRange(0, frameLength);

                if (Sum(frame[1..^1]) != frame[^1])
                {
                    Debug.WriteLine($"[Log] {nameof(PF200Parsing)}.{nameof(Read)}, Wrong sum, frame dropped: {Convert.ToHexString(frame)}");
                    continue;
                }

                OnParsing?.Invoke(new Command(frame[1], frame[4..^1]));
            }
        }

        /// <summary>
        /// The meter's clock from a Read.Clock reply. A clock never set (six zero bytes) or a field
        /// out of range throws ParsingException 501002.
        /// </summary>
        public DateTime GetClock(Command command)
        {
            byte[] data = Reply(command, ClockCode, 6);
            try
            {
                return new DateTime(2000 + data[0], data[1], data[2], data[3], data[4], data[5]);
            }
            catch (ArgumentOutOfRangeException)
            {
                throw new ParsingException(ParsingException.InvalidClock, $"{nameof(PF200Parsing)}.{nameof(GetClock)}, Clock not usable: {Convert.ToHexString(data)}");
            }
        }

        /// <summary>
        /// The readings from a Read.Memory reply, 9 bytes each: yy MM dd HH mm, PEF (L/min),
        /// FEV1 (hundredths of a litre), big-endian.
        /// </summary>
        public Record[] GetRecords(Command command)
        {
            byte[] data = Reply(command, MemoryCode, RecordLength);
            if (data.Length % RecordLength != 0)
                throw new ParsingException(ParsingException.InvalidReply, $"{nameof(PF200Parsing)}.{nameof(GetRecords)}, Length {data.Length} not a whole number of records");

            return data.Chunk(RecordLength)
                .Select(r => new Record(
                    new DateTime(2000 + r[0], r[1], r[2], r[3], r[4], 0),
                    (r[5] << 8) | r[6],
                    ((r[7] << 8) | r[8]) / 100.0))
                .ToArray();
        }

        /// <summary>
        /// The best value in L/min from a Read.BestValue reply.
        /// </summary>
        public int GetBestValue(Command command)
        {
            byte[] data = Reply(command, BestValueCode, 2);
            return (data[0] << 8) | data[1];
        }

        /// <summary>
        /// The data of a reply to the given command, at least the given length; otherwise
        /// ParsingException 501001.
        /// </summary>
        private static byte[] Reply(Command command, int commandCode, int minLength)
        {
            if (command.CommandCode != commandCode || command.Data.Length < minLength)
                throw new ParsingException(ParsingException.InvalidReply, $"{nameof(PF200Parsing)}, Reply {command.CommandCode:X2} with {command.Data.Length} bytes is not a reply to {commandCode:X2}");

            return command.Data;
        }

        private static byte Sum(byte[] bytes)
        {
            return (byte)bytes.Sum(b => b);
        }
    }
}

/*
 * Unit tests of PF200Parsing with no device attached. The Parse helper feeds byte arrays into Read
 * as separate calls and collects every command raised through OnParsing. This lets a test control
 * exactly how a frame is split and what surrounds it. Two tests check that the getters reject bad
 * replies by their ParsingException codes.
 */
using VallerixCommand.Core.Commands.PF200;
using VallerixCommand.Core.Device.PF200;
using VallerixCommand.Core.Exceptions;
using VallerixCommand.Core.Models;
using Xunit;

namespace Tests
{
    /// <summary>
    /// PF200Parsing.Read as pf200-protocol.md describes it: any split, bytes before 0xAA skipped,
    /// a frame with a wrong sum dropped.
    /// </summary>
    public class Pf200ParsingTests
    {
        // 0x2E reply with best value 450 (0x01C2): sum = 2E + 00 + 02 + 01 + C2 = 0xF3.
        private static readonly byte[] BestValueReply = [0xAA, 0x2E, 0x00, 0x02, 0x01, 0xC2, 0xF3];

        [Fact]
        public void Read_FrameSplitOverSeveralCalls_RaisesOneCommand()
        {
            // The split is AA 2E | 00 02 01 | C2 F3, which cuts both the header and the data, so
            // the parser must buffer across calls.
            List<Command> commands = Parse(BestValueReply[..2], BestValueReply[2..5], BestValueReply[5..]);

            Command command = Assert.Single(commands);
            Assert.Equal(0x2E, command.CommandCode);
            Assert.Equal(450, new PF200Parsing().GetBestValue(command));
        }

        [Fact]
        public void Read_BytesBeforeTheFrame_AreSkipped()
        {
            // The leading bytes include 0x2E, the frame's own command code. It is still skipped,
            // because only 0xAA starts a frame.
            List<Command> commands = Parse([0x00, 0x15, 0x2E, .. BestValueReply]);

            Assert.Equal([0x01, 0xC2], Assert.Single(commands).Data);
        }

        [Fact]
        public void Read_WrongSum_DropsThatFrameOnly()
        {
            // Changing only the last byte, F3 to F4, breaks the sum. The Clear.Memory packet that
            // follows in the same read must still be found after the bad frame is dropped.
            byte[] wrongSum = [.. BestValueReply[..^1], 0xF4];

            List<Command> commands = Parse([.. wrongSum, .. new PF200Parsing().Packet(Clear.Memory)]);

            Assert.Equal(0x2C, Assert.Single(commands).CommandCode);
        }

        [Fact]
        public void GetBestValue_ReplyOfAnotherCommand_Throws501001()
        {
            var ex = Assert.Throws<ParsingException>(() => new PF200Parsing().GetBestValue(new Command(0x20, new byte[6])));

            Assert.Equal(501001, ex.ErrorCode);
        }

        /// <summary>
        /// Each array is one Read call, and commands are gathered in the order OnParsing raises
        /// them.
        /// </summary>
        private static List<Command> Parse(params byte[][] reads)
        {
            var parsing = new PF200Parsing();
            var commands = new List<Command>();
            parsing.OnParsing += commands.Add;
            foreach (byte[] read in reads)
                parsing.Read(read);
            return commands;
        }
    }
}

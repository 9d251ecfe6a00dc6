namespace VallerixCommand.Core.Models
{
    /// <summary>
    /// One frame received from the meter: its command code and its data.
    /// </summary>
    public class Command
    {
        public Command(int commandCode, byte[] data)
        {
            CommandCode = commandCode;
            Data = data;
        }

        public int CommandCode { get; }

        public byte[] Data { get; }
    }
}

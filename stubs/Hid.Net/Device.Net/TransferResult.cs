// Stand-in for the Device.Net package (not served here): the result of one read.
namespace Device.Net
{
    /// <summary>
    /// One input report as read, its report-ID byte first.
    /// </summary>
    public class TransferResult
    {
        public TransferResult(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; }
    }
}

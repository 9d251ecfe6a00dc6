namespace VallerixCommand.Core.Commands.PF200
{
    /// <summary>
    /// Write commands of the PF200, each the unframed payload [cmd, data…].
    /// </summary>
    public static class Write
    {
        /// <summary>
        /// Sets the meter's clock: yy MM dd HH mm ss, yy = year - 2000. Answered by 0x21.
        /// </summary>
        public static byte[] Clock(DateTime dateTime)
        {
            return
            [
                0x21,
                (byte)(dateTime.Year - 2000), (byte)dateTime.Month, (byte)dateTime.Day,
                (byte)dateTime.Hour, (byte)dateTime.Minute, (byte)dateTime.Second,
            ];
        }

        /// <summary>
        /// Sets the best value in L/min, 2 bytes big-endian. Answered by 0x2D.
        /// </summary>
        public static byte[] BestValue(int bestValue)
        {
            return [0x2D, (byte)(bestValue >> 8), (byte)bestValue];
        }
    }
}

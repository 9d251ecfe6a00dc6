namespace VallerixCommand.Core.Commands.PF200
{
    /// <summary>
    /// Read commands of the PF200, each the unframed payload [cmd]; PF200Parsing.Packet frames it.
    /// </summary>
    public static class Read
    {
        /// <summary>
        /// Answered by 0x20 with yy MM dd HH mm ss.
        /// </summary>
        public static byte[] Clock => [0x20];

        /// <summary>
        /// Answered by 0x2F (47) with 9 bytes a record, or by 0x15 when the memory is empty.
        /// </summary>
        public static byte[] Memory => [0x2F];

        /// <summary>
        /// Answered by 0x2E with the best value, 2 bytes big-endian.
        /// </summary>
        public static byte[] BestValue => [0x2E];
    }
}

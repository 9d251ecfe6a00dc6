namespace VallerixCommand.Core.Commands.PF200
{
    /// <summary>
    /// Clear commands of the PF200, each the unframed payload [cmd].
    /// </summary>
    public static class Clear
    {
        /// <summary>
        /// Empties the meter's memory. Answered by 0x2C.
        /// </summary>
        public static byte[] Memory => [0x2C];
    }
}

namespace VallerixCommand.Core.Exceptions
{
    /// <summary>
    /// A meter reply that cannot be read: 501001 for a reply of another command or one too short,
    /// 501002 for a clock that is unusable (never set, or a field out of range).
    /// </summary>
    public class ParsingException : Exception
    {
        public const int InvalidReply = 501001;
        public const int InvalidClock = 501002;

        public int ErrorCode { get; }

        public ParsingException(int errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
            System.Diagnostics.Debug.WriteLine($"[{nameof(ParsingException)}] ErrorCode: {errorCode}, Message: {message}");
        }
    }
}

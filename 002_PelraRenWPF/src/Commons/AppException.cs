namespace PelraRen.WPF.Commons;

/// <summary>
/// Carries a numeric code from ErrorCode so callers can branch on the failure kind without parsing
/// the message.
/// </summary>
public class AppException : Exception
{
    /// <summary>
    /// Gets the application-defined error code representing the specific type of failure.
    /// </summary>
    public int ErrorCode { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="AppException"/> class.
    /// </summary>
    /// <param name="errorCode">The application-defined error code.</param>
    /// <param name="message">A human-readable message describing the error.</param>
    /// <param name="inner">The inner exception, if any.</param>
    public AppException(int errorCode, string message, Exception? inner = null)
        : base(message, inner)
    {
        // Codes are plain ints with no check, so any value, including one not defined in
        // ErrorCode, is accepted.
        ErrorCode = errorCode;
    }
}

namespace DeviceCommToolkit.WPF.Exceptions
{
    /// <summary>
    /// Base base class for all custom exceptions in this project, 
    /// containing ErrorCode and Message to facilitate follow-up processing.
    /// </summary>
    public abstract class DeviceCommToolkitException : Exception
    {
        public int ErrorCode { get; }

        /// <summary>
        /// Each construction writes the code and message to debug output, and the inner message too
        /// if present, even if the exception is never thrown.
        /// </summary>
        protected DeviceCommToolkitException(int errorCode, string message, Exception? innerException = null)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
            // The underlying exception information can be recorded in the Debug output or log to aid debugging.
            System.Diagnostics.Debug.WriteLine($"[{GetType().Name}] ErrorCode: {errorCode}, Message: {message}");
            if (innerException is not null)
            {
                System.Diagnostics.Debug.WriteLine($"    > Exception Message: {innerException.Message}");
            }
        }
    }

    /// <summary>
    /// Exceptions related to the "connection phase" usually indicate that the device cannot be found, the permissions are insufficient, or the connection cannot be established.
    /// </summary>
    public class ConnectionException : DeviceCommToolkitException
    {
        /// <summary>
        /// Expects the codes from the Connection or Discovery modules of ErrorCode.
        /// </summary>
        public ConnectionException(int errorCode, string message, Exception? innerException = null)
            : base(errorCode, message, innerException) { }
    }

    /// <summary>
    /// Exceptions caused by "communication phase" usually mean that data reading and writing failed.
    /// </summary>
    public class CommunicationException : DeviceCommToolkitException
    {
        /// <summary>
        /// Expects the codes from the Transmission module of ErrorCode.
        /// </summary>
        public CommunicationException(int errorCode, string message, Exception? innerException = null)
            : base(errorCode, message, innerException) { }
    }
}

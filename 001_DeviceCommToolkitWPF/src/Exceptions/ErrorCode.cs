namespace DeviceCommToolkit.WPF.Exceptions
{
    /// <summary>
    /// Code = Category + Module + Type, for example 120000 + 3000 + 20 = 123020 for a BLE write
    /// failure; Type stays below 1000 so the parts never overlap.
    /// </summary>
    public static class ErrorCode
    {
        private static class Category
        {
            public const int General = 100_000;
            public const int USB = 110_000;
            public const int BLE = 120_000;
        }

        public static class General
        {
            /// <summary>
            /// General codes all fall in the Connection module, giving 101099, 101005, 101004 and
            /// 101006.
            /// </summary>
            public const int Unknown = Category.General + Module.Connection + Type.Unknown;
            public const int NotConnected = Category.General + Module.Connection + Type.NotConnected;
            public const int AlreadyConnected = Category.General + Module.Connection + Type.AlreadyConnected;
            public const int ConnectTimeout = Category.General + Module.Connection + Type.Timeout;
        }

        private static class Module
        {
            public const int Connection = 1000;
            public const int Discovery = 2000;
            public const int Transmission = 3000;
            public const int Security = 4000;
        }

        private static class Type
        {
            /// <summary>
            /// 99 is used so that unknown sorts after every specific type within its module.
            /// </summary>
            public const int Unknown = 99;
            public const int DeviceNotFound = 1; // e.g. "No matching device is found"
            public const int NotSelected = 2; // e.g. "No device is selected"
            public const int ConnectFailed = 3; // e.g. "Failed to connect"
            public const int AlreadyConnected = 4; // e.g. "Device is already connected"
            public const int NotConnected = 5; // e.g. "Device is disconnected"
            public const int Timeout = 6; // e.g. "Connection Timeout"
            public const int WriteFailed = 20; // e.g. "Failed to write data" 
            public const int ReadFailed = 21; // e.g. "Failed to read data"
            /// <summary>
            /// Shares its wording with NotConnected but has a different value, 22 versus 5, and
            /// belongs to the Transmission module.
            /// </summary>
            public const int DeviceDisconnected = 22; // e.g. "Device is disconnected"
            
            // Service/Characteristic
            public const int GattServiceError = 40; // e.g. "No required Service/Characteristic found"
            public const int PairingError = 41; // e.g. "Pairing failed"
        }

        public static class USB
        {
            /// <summary>
            /// USB uses the Discovery module for DeviceNotFound, 112001, while BLE uses Connection,
            /// 121001; match on the full constant, not the module digit.
            /// </summary>
            public const int DeviceNotFound = Category.USB + Module.Discovery + Type.DeviceNotFound;
            public const int ConnectFailed = Category.USB + Module.Connection + Type.ConnectFailed;
            public const int WriteFailed = Category.USB + Module.Transmission + Type.WriteFailed;
            public const int ReadFailed = Category.USB + Module.Transmission + Type.ReadFailed;
            public const int DeviceDisconnected = Category.USB + Module.Transmission + Type.DeviceDisconnected;
        }

        public static class BLE
        {
            // 121xxx: Connection-related errors (DeviceNotFound, ConnectFailed, ...)
            public const int DeviceNotFound = Category.BLE + Module.Connection + Type.DeviceNotFound;
            public const int ConnectFailed = Category.BLE + Module.Connection + Type.ConnectFailed;
            
            // 123xxx: Data transmission errors (WriteFailed, ReadFailed, DeviceDisconnected, ...)
            public const int WriteFailed = Category.BLE + Module.Transmission + Type.WriteFailed;
            public const int ReadFailed = Category.BLE + Module.Transmission + Type.ReadFailed;
            public const int DeviceDisconnected = Category.BLE + Module.Transmission + Type.DeviceDisconnected;

            /// <summary>
            /// Falls in the Discovery module: 122002.
            /// </summary>
            public const int NoDeviceSelected = Category.BLE + Module.Discovery + Type.NotSelected;

            // 124xxx: Security-Related Errors (Pairing Failures, Certificate Validation Failure...)
            public const int PairingFailed = Category.BLE + Module.Security + Type.PairingError;

            // 12104x: GATT-Related Errors
            public const int GattServiceNotFound = Category.BLE + Module.Connection + Type.GattServiceError;
            
        }
    }
}

/*
 * Holds the GATT service and characteristic UUIDs for the WBPO32G device. They are parsed once
 * into static readonly Guid fields that callers compare against discovered services.
 */
namespace DeviceCommToolkit.WPF.Commons
{
    public static class GattType
    {
        /// <summary>
        /// https://developer.nordicsemi.com/nRF_Connect_SDK/doc/1.4.0/nrf/include/custom_characteristics.html
        /// </summary>
        public static class WBPO32G
        {
            public static class Service
            {
                public static readonly Guid Main
                    = Guid.Parse("0000fff0-0000-1000-8000-00805f9b34fb");
            }
            
            public static class Characteristic
            {
                /// <summary>
                /// These UUIDs use the standard Bluetooth base UUID with short values 0xFFF1 and
                /// 0xFFF2. Guid.Parse ignores case, so the mixed casing here has no effect.
                /// </summary>
                public static readonly Guid Notify = Guid.Parse("0000FFF1-0000-1000-8000-00805F9B34FB");
                public static readonly Guid Write = Guid.Parse("0000FFF2-0000-1000-8000-00805F9B34FB");
            }
        }

    }
}

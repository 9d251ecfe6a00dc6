/*
 * Packs device identifiers into uint values: bit 14 marks USB, bit 15 marks BLE, and the low byte
 * picks the model. Each group's Other value is just its transport bit.
 */
namespace DeviceCommToolkit.WPF.Commons
{
    public static class DeviceType
    {
        const uint USBModel = 1 << 14;   // 0x4000
        const uint BLEModel = 1 << 15;   // 0x8000
        const uint ChipModel = 1 << 8;   // 0x0100

        public const uint Null = 0;

        public static class BLE
        {
            public const uint WBPO32G = BLEModel | 0x10;
            public const uint Other = BLEModel;
        }

        public static class USB
        {
            public const uint WBPO32G = USBModel | 0x10;
            /// <summary>
            /// Evaluates to 0x4000 | 0x0100 | 0x11 = 0x4111.
            /// </summary>
            public const uint HT42B564 = USBModel | ChipModel | 0x11;

            /// <summary>
            /// Other is a const, so using it before its declaration is legal. PF200 is 0x4000 |
            /// 0x20 = 0x4020.
            /// </summary>
            public const uint PF200 = Other | 0x20;
            public const uint PF200BT = Other | 0x21;
            public const uint PF200BTC = Other | 0x22;

            public const uint Other = USBModel;

        }
    }
}

/*
 * Tests of the device-communication library: connecting over USB with no device present, framing
 * payloads for each chip family, turning device-change messages into insert and remove callbacks,
 * and switching the UI language. Each test builds its own objects. Tests that touch process-wide
 * state (the static monitor callbacks, the current cultures, the language singleton's event)
 * restore it in a finally block, so later tests see it unchanged.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using DeviceCommToolkit.WPF.Commons;
using DeviceCommToolkit.WPF.Exceptions;
using DeviceCommToolkit.WPF.Services.DeviceConnection;
using DeviceCommToolkit.WPF.Services.LanguageManager;
using DeviceCommToolkit.WPF.Services.Packet;
using Xunit;

namespace Tests
{
    public class LibraryTests
    {
        [Fact]
        public async Task UsbConnectWithNoSuchDeviceReportsDeviceNotFound()
        {
            // Events can arrive on another thread, so the test waits on TaskCompletionSource
            // tasks. TrySetResult keeps a repeated event from throwing.
            var services = new DeviceConnectServices(DeviceType.USB.PF200);
            var error = new TaskCompletionSource<int>();
            var connected = new TaskCompletionSource<bool>();
            services.OnError += code => error.TrySetResult(code);
            services.OnConnect += isConnected => connected.TrySetResult(isConnected);

            // No device, real or stand-in, answers at this VID/PID.
            services.Connect(0x5678, 0x1234);

            // A failed USB connect is expected to raise both OnError with DeviceNotFound and
            // OnConnect(false). The 10-second WaitAsync makes a missing event fail the test
            // instead of hanging it.
            Assert.Equal(ErrorCode.USB.DeviceNotFound, await error.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.False(await connected.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void PacketParsingFramesAndUnframesEachChipFamily()
        {
            byte[] payload = [0xAA, 0x20, 0x00];

            var pf200 = new PacketParsing(DeviceType.USB.PF200);
            byte[] pf200Packet = pf200.Packet(payload);
            // For the PF200 the packet is a zero byte, then 0xF3, then the payload. The low nibble
            // 3 equals the three payload bytes.
            Assert.Equal(new byte[] { 0x00, 0xF3, 0xAA, 0x20, 0x00 }, pf200Packet);
            // A report is zero-padded after the payload; the length nibble bounds it.
            Assert.Equal(payload, pf200.Payload([.. pf200Packet, 0, 0, 0, 0]));

            var pf200Btc = new PacketParsing(DeviceType.USB.PF200BTC);
            // The PF200BTC prefix 0x03 matches the payload's three bytes. Payload drops the
            // trailing 0x00 that follows them.
            Assert.Equal(new byte[] { 0x03, 0xAA, 0x20, 0x00 }, pf200Btc.Packet(payload));
            Assert.Equal(payload, pf200Btc.Payload([0x03, 0xAA, 0x20, 0x00, 0x00]));

            var ble = new PacketParsing(DeviceType.BLE.WBPO32G);
            // Assert.Same checks that BLE packets are the caller's own array, passed through as
            // is, not a copy.
            Assert.Same(payload, ble.Packet(payload));
            Assert.Equal(payload, ble.Payload(payload));

            var unknown = new PacketParsing(DeviceType.Null);
            // A device type with no framing rule gives empty arrays both ways, never an exception.
            Assert.Empty(unknown.Packet(payload));
            Assert.Empty(unknown.Payload(pf200Packet));
        }

        [Fact]
        public void PacketParsingGivesEmptyPayloadForTooShortReport()
        {
            // The 0xF5 byte claims five payload bytes but only one follows, so Payload returns an
            // empty array instead of reading past the end.
            Assert.Empty(new PacketParsing(DeviceType.USB.PF200).Payload([0x00, 0xF5, 0xAA]));
        }

        /// <summary>
        /// The unmanaged layout of the message handed to UsbDeviceMonitor.WndProc. SizeConst 255
        /// gives Name a fixed inline character buffer, so Marshal.SizeOf includes the whole path
        /// field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct DeviceInterfaceBroadcast
        {
            public int Size;
            public int DeviceType;
            public int Reserved;
            public Guid ClassGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string Name;
        }

        /// <summary>
        /// Builds the structure in unmanaged memory, as the window message carries it, and feeds it
        /// straight to the monitor's message hook. No window is involved, so the handle is zero.
        /// </summary>
        private static void SendDeviceChange(int eventType, string devicePath)
        {
            var broadcast = new DeviceInterfaceBroadcast { DeviceType = 5, Name = devicePath };
            // Size must hold the marshalled size before the copy, because it is part of the
            // structure written to lParam.
            broadcast.Size = Marshal.SizeOf(broadcast);
            IntPtr lParam = Marshal.AllocHGlobal(broadcast.Size);
            try
            {
                Marshal.StructureToPtr(broadcast, lParam, false);
                bool handled = false;
                UsbDeviceMonitor.WndProc(IntPtr.Zero, 0x0219, eventType, lParam, ref handled);
            }
            finally
            {
                // The buffer is freed even if WndProc throws. WndProc is synchronous here, so
                // nothing reads lParam afterwards.
                Marshal.FreeHGlobal(lParam);
            }
        }

        [Fact]
        public void UsbDeviceMonitorRaisesInsertedAndRemovedWithVidAndPid()
        {
            var events = new List<string>();
            UsbDeviceMonitor.OnDeviceInserted = (vid, pid) => events.Add($"in {vid:X4} {pid:X4}");
            UsbDeviceMonitor.OnDeviceRemoved = (vid, pid) => events.Add($"out {vid:X4} {pid:X4}");
            try
            {
                // The first event type is expected to give an insertion and the second a removal.
                // The removal path is lower case, and the parsed numbers still match.
                SendDeviceChange(0x8000, @"\\?\USB#VID_04B4&PID_5500#0001#{a5dcbf10-6530-11d2-901f-00c04fb951ed}");
                SendDeviceChange(0x8004, @"\\?\usb#vid_04b4&pid_5500#0001#{a5dcbf10-6530-11d2-901f-00c04fb951ed}");
                // A path with no VID/PID part must raise nothing, which is why the expected list
                // has only two entries.
                SendDeviceChange(0x8000, @"\\?\HID#Keyboard#0001");

                Assert.Equal(["in 04B4 5500", "out 04B4 5500"], events);
            }
            finally
            {
                // The callbacks are static, so leaving them set would let later tests write into
                // this test's list.
                UsbDeviceMonitor.OnDeviceInserted = null;
                UsbDeviceMonitor.OnDeviceRemoved = null;
            }
        }

        [Fact]
        public void LanguageManagerGivesStringForKeyAndNullForUnknown()
        {
            var culture = CultureInfo.CurrentCulture;
            var uiCulture = CultureInfo.CurrentUICulture;
            var changed = new List<string?>();
            System.ComponentModel.PropertyChangedEventHandler handler = (s, e) => changed.Add(e.PropertyName);
            LanguageManager.Instance.PropertyChanged += handler;
            try
            {
                LanguageManager.Instance.ChangeLanguage(new CultureInfo("de"));

                Assert.Equal("de", CultureInfo.CurrentUICulture.Name);
                // ChangeLanguage is expected to raise PropertyChanged exactly once, with an empty
                // property name. WPF bindings treat an empty name as every property changed, so
                // indexer bindings refresh.
                Assert.Equal([string.Empty], changed);
                // Cultures without their own strings fall back to the English resources.
                Assert.Equal("Connect", LanguageManager.Instance["ViewStr_Connect"]);
                // An unknown key yields null rather than throwing or echoing the key.
                Assert.Null(LanguageManager.Instance["No_Such_Key"]);
            }
            finally
            {
                LanguageManager.Instance.PropertyChanged -= handler;
                // The language change alters the thread's cultures. Restoring both keeps later
                // culture-sensitive tests unaffected.
                CultureInfo.CurrentCulture = culture;
                CultureInfo.CurrentUICulture = uiCulture;
            }
        }
    }
}

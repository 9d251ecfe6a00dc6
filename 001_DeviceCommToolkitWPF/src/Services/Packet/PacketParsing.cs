using DeviceCommToolkit.WPF.Commons;
using System;
using System.Diagnostics;
using System.Linq;

namespace DeviceCommToolkit.WPF.Services.Packet
{
    /// <summary>
    /// Provides methods for parsing and constructing packets based on the device type. This 
    /// class supports different transport mediums (USB and BLE) and handles the encapsulation 
    /// and extraction of payloads for specific devices.
    /// </summary>
    /// <remarks>
    /// The class is designed to work with various device types and their corresponding 
    /// transport mediums. Each device type has a defined transport header length and payload length 
    /// format, which determines how packets are parsed and constructed. Unsupported device types 
    /// or invalid packet formats are handled gracefully with appropriate error reporting.
    /// </remarks>
    internal class PacketParsing
    {
        /// <summary>
        /// Holds a DeviceType value as a raw uint; any value not listed in the switches makes Payload
        /// and Packet return an empty array.
        /// </summary>
        private uint _deviceType = DeviceType.Null;

        /// <summary>
        /// Provides logic for parsing and constructing packets based on a specified device type. This class
        /// encapsulates methods for encoding and decoding communication packets, adhering to the structure and
        /// transport mediums defined by the device type.
        /// </summary>
        public PacketParsing(uint deviceType)
        {
            // Fixed for the lifetime of this parser, so one instance serves only one chip type.
            _deviceType = deviceType;
        }

        /// <summary>
        /// Extracts the payload from the provided packet buffer, taking into account the transport header and payload 
        /// length as defined by the device type. Handles various device types with specific logic for parsing 
        /// transport headers and payload lengths.
        /// </summary>
        /// <param name="packetBuffer">The raw packet data from which the payload is extracted.</param>
        /// <returns>An array of bytes representing the extracted payload, or an empty array if the payload cannot be extracted.</returns>
        public byte[] Payload(byte[] packetBuffer)
        {
            // Out-of-range reads, such as a buffer shorter than two bytes or a length byte that
            // exceeds the data, are caught below and turned into an empty array instead of being
            // thrown.
            try
            {
                int transportHead = 0;
                int payloadLength = 0;

                // The header length and the location of the length field depend on the chip, and
                // each case mirrors the framing written by Packet.
                switch (_deviceType)
                {
                    case DeviceType.USB.WBPO32G:               // 0x4010
                    case DeviceType.USB.PF200BT:              // 0x4021
                        transportHead = TransportHeaderLength.USB.WBPO32G;
                        // The second byte carries the full payload length. For example, 00 03 AA
                        // BB CC gives AA BB CC.
                        payloadLength = packetBuffer[1];
                        break;

                    case DeviceType.USB.HT42B564:               // 0x4111
                        transportHead = TransportHeaderLength.USB.HT42B564;
                        // Only the low nibble is the length, because Packet sets the high nibble
                        // to 0xF. For example, 0xF3 gives 3 bytes, so this format allows at most
                        // 15.
                        payloadLength = packetBuffer[1] & 0x0F;
                        break;

                    case DeviceType.USB.PF200:               // 0x4020
                        transportHead = TransportHeaderLength.USB.PF200;
                        payloadLength = packetBuffer[1] & 0x0F;
                        break;

                    case DeviceType.USB.PF200BTC:
                        transportHead = TransportHeaderLength.USB.PF200BTC;
                        // A one-byte header that is itself the length. For example, 02 AA BB gives
                        // AA BB.
                        payloadLength = packetBuffer[0];
                        break;

                    case DeviceType.BLE.WBPO32G:
                        transportHead = TransportHeaderLength.BLE.WBPO32G;
                        // No framing is used, so the whole buffer is the payload.
                        payloadLength = packetBuffer.Length;
                        break;

                    // Unknown types leave the header and length at 0, which yields an empty slice
                    // rather than an error.
                    default:
                        break;
                }

                // Validate payload length and packetBuffer length.
                if (packetBuffer.Length < transportHead)
                    throw new ArgumentException("packet length is less than the offset.");

                // Extract subarray of packetBuffer.
                byte[] payloadBuffer = packetBuffer[new Range(transportHead, transportHead + payloadLength)];

                // The range is a copy, so changes to the result do not affect packetBuffer.
                return payloadBuffer;
            }
            catch (ArgumentException aex)
            {
                Debug.WriteLine($"[PacketParsing][ArgumentException] {aex}");
                // Both catch paths report failure the same way, with an empty array, so callers
                // cannot distinguish a bad packet from an empty one.
                return Array.Empty<byte>();
            }
            catch (Exception ex)
            {
                Debug.WriteLine($"[PacketParsing][Exception] {ex}");
                return Array.Empty<byte>();
            }
        }

        /// <summary>
        /// Constructs a packet based on the specified device type, encapsulating the provided payload in a transport 
        /// header specific to the device's communication medium (USB or BLE). Handles different packet structures 
        /// depending on the device type, including header information and payload encoding.
        /// </summary>
        /// <param name="payloadBuffer">The payload to be encapsulated in the packet.</param>
        /// <returns>An array of bytes representing the constructed packet.</returns>
        public byte[] Packet(byte[] payloadBuffer)
        {
            // Every framed layout builds a new array, while the unframed case returns the caller's
            // own array.
            byte[] packet;
            byte[] temp = Array.Empty<byte>();

            switch (_deviceType)
            {
                case DeviceType.USB.WBPO32G:    // 0x4010
                case DeviceType.USB.PF200BT:   // 0x4021
                    temp = new byte[payloadBuffer.Length + 2];
                    temp[0] = 0x00;
                    // The cast keeps only the low 8 bits of the length, so payloads longer than
                    // 255 bytes get a wrong length byte.
                    temp[1] = (byte)payloadBuffer.Length;
                    Array.Copy(payloadBuffer, 0, temp, 2, payloadBuffer.Length);
                    packet = temp;
                    break;

                case DeviceType.USB.HT42B564:    // 0x4111
                    temp = new byte[payloadBuffer.Length + 2];
                    temp[0] = 0x00;
                    // The high nibble 0xF marks the length byte. Lengths of 16 or more spill into
                    // that nibble and break the marker, so payloads must be at most 15 bytes. For
                    // example, 3 becomes 0xF3.
                    temp[1] = (byte)((payloadBuffer.Length) | 0xF0);
                    Array.Copy(payloadBuffer, 0, temp, 2, payloadBuffer.Length);
                    packet = temp;
                    break;

                case DeviceType.USB.PF200:    // 0x4020
                    temp = new byte[payloadBuffer.Length + 2];
                    temp[0] = 0x00;
                    temp[1] = (byte)((payloadBuffer.Length) | 0xF0);
                    Array.Copy(payloadBuffer, 0, temp, 2, payloadBuffer.Length);
                    packet = temp;
                    break;

                case DeviceType.USB.PF200BTC:    // 0x4022
                    temp = new byte[payloadBuffer.Length + 1];
                    // A payload of length 256 would be written as 0.
                    temp[0] = (byte)payloadBuffer.Length;
                    Array.Copy(payloadBuffer, 0, temp, 1, payloadBuffer.Length);
                    packet = temp;
                    break;

                case DeviceType.BLE.WBPO32G:
                    // No copy is made for this type, so the returned packet is the same array as
                    // the input.
                    packet = payloadBuffer;
                    break;
                default:
                    // An unsupported type produces an empty packet instead of an exception.
                    packet = Array.Empty<byte>();
                    break;
            }

            return packet;
        }

        /// <summary>
        /// These values must match the header sizes that Packet writes for each chip type.
        /// </summary>
        private static class TransportHeaderLength
        {
            public static class BLE
            {
                public const int WBPO32G = 0;
                public const int Other = 0;
            }

            public static class USB
            {
                public const int WBPO32G = 2;
                public const int HT42B564 = 2;
                public const int PF200 = 2;
                public const int PF200BT = 2;
                public const int PF200BTC = 1;
                public const int Other = 2;
            }
        }
    }
}

/*
 * Each method fills the same SicpSetLedControl struct, differing only in Lightup and the color
 * bytes, and serializes it with PhilipsPacket.SerializeMsgHdr. It then writes the checksum into
 * the returned array, giving callers a ready-to-send byte array.
 */
using System.Runtime.InteropServices;

namespace DisplayPhilips.Communication
{
    /// <summary>
    /// Builds complete LED control packets with the checksum filled in.
    /// </summary>
    public class PhilipsMessageCreation
    {
        /// <summary>
        /// The channels go into the packet unchanged, e.g. (255, 128, 0) gives Red 255, Green 128,
        /// Blue 0.
        /// </summary>
        public static byte[] CreateSetLedPkt(byte crR, byte crG, byte crB)
        {           
            // MessageSize is the marshalled struct size, and the checksum is written at the fixed
            // index 8, so changing the struct layout also requires moving that index.
            PhilipsPacket.SicpSetLedControl setControl = new PhilipsPacket.SicpSetLedControl()
                {
                    Control = PhilipsPacket.LedControl,
                    Group = PhilipsPacket.LedGroup,
                    CommandType = (byte)PhilipsPacket.SicpCommandType.SetLedControl,
                    Lightup = (byte)PhilipsPacket.LedLightUp.LedOn,
                    Red = crR,
                    Green = crG,
                    Blue = crB,
                    MessageSize = (byte)Marshal.SizeOf(typeof(PhilipsPacket.SicpSetLedControl))
                };
            
            byte[] payload = PhilipsPacket.SerializeMsgHdr(setControl);
            // Byte 8 is the Checksum field; it is computed over bytes 0 to 7, so it must be
            // written after serialising.
            payload[8] = PhilipsPacket.GetDataCheckSum(payload); // Fix Checksum

            return payload;
        }

        public static byte[] CreateLedOffPkt()
        {
            // Lightup is LedOff here, and each color byte is set to 0xFF.
            PhilipsPacket.SicpSetLedControl setControl = new PhilipsPacket.SicpSetLedControl()
                {
                    Control = PhilipsPacket.LedControl,
                    Group = PhilipsPacket.LedGroup,
                    CommandType = (byte)PhilipsPacket.SicpCommandType.SetLedControl,
                    Lightup = (byte)PhilipsPacket.LedLightUp.LedOff,
                    Red = 0xFF,
                    Green = 0xFF,
                    Blue = 0xFF,
                    MessageSize = (byte)Marshal.SizeOf(typeof(PhilipsPacket.SicpSetLedControl))
                };

            byte[] payload = PhilipsPacket.SerializeMsgHdr(setControl);
            // Same checksum step as the set packet: it must come after serialising.
            payload[8] = PhilipsPacket.GetDataCheckSum(payload); // Fix Checksum

            return payload;
        }
    }
}

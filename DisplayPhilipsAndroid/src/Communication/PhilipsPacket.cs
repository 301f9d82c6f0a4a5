/*
 * Describes the byte-level messages exchanged with a Philips display over its SICP control
 * protocol: command and reply codes, one byte-packed struct per message, and an XOR checksum. The
 * Serialize helpers copy a struct's exact in-memory bytes into a managed array through a temporary
 * unmanaged block, optionally followed by payload bytes. DeserializeMsgHdr copies bytes back into
 * a struct. The state machine sends arrays built from these types and reads the reply code at
 * ResponseCodeIndex.
 */
using System;
using System.Runtime.InteropServices;

namespace DisplayPhilips.Communication
{
    public class PhilipsPacket
    {
        #region Packet Definitions and Support Methods

        /// <summary>
        /// Byte values written into the CommandType field; the Set and Get codes for the same
        /// feature differ by one.
        /// </summary>
        public enum SicpCommandType : byte
        {
            SetPowerState = 0x18,
            GetPowerState = 0x19,
            SetLedControl = 0xF3,
            GetLedControl = 0xF4
        };

        public const byte LedControl = 0x01;
        public const byte LedGroup = 0; // System LED Only (Single Display)

        // Acknowledgement Codes
        public enum ResponseCode
        {
            /// <summary>
            /// Read from byte ResponseCodeIndex of a reply. The state machine counts both Ack and
            /// Nav as a successful send, and treats any other value, Nack included, as a failure.
            /// </summary>
            Ack = 0x06,
            Nack = 0x15,
            Nav = 0x18 // Not Available
        };

        public enum ScreenState : byte
        {
            ScreenOff = 0x01,
            ScreenOn = 0x02
        };

        public enum LedLightUp : byte
        {
            LedOff = 0x00,
            LedOn = 0x01
        };

        // (Lightup, Red, Green, Blue) = (False, 0xFF, 0xFF, 0xFF)

        public const int ResponseCodeIndex = 4;

        /// <summary>
        /// XORs every byte except the last, which is the checksum slot itself, so the result can be
        /// stored there. Example for {0x05, 0x01, 0x00, 0x19, cs}: 0x05^0x01 = 0x04, then ^0x00 =
        /// 0x04, then ^0x19 = 0x1D, and cs is ignored. A null array yields 0.
        /// </summary>
        public static byte GetDataCheckSum(byte[] data)
        {
            int ans = 0;

            if (data != null)
            {    
                // Set it to the first two bytes
                ans = (data[0] ^ data[1]) & 0xFF;
                
                // Now, do the loop
                for (int i = 2; i < data.Length - 1; i++)
                {
                    ans = (ans ^ data[i]) & 0xFF;    
                }
            }

            return (byte)(ans & 0xFF);
        }
        #endregion


        #region Message Definitions

        /// <summary>
        /// Sequential layout with Pack = 1 keeps the fields in declaration order with no padding.
        /// Marshal.SizeOf therefore equals the field count (3 here), and the serialized bytes
        /// follow the wire order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SicpHeader
        {
            /// <summary>
            /// In a reply, the state machine requires this first byte to equal the number of bytes
            /// received, so it counts the whole message including itself.
            /// </summary>
            public byte MessageSize;
            public byte Control;
            public byte Group;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SicpCommand
        {
            public byte MessageSize;
            public byte Control;
            public byte Group;
            public byte CommandType;
        }

        /// <summary>
        /// Six bytes long; Checksum comes last, so GetDataCheckSum covers the five bytes before it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SicpSetPowerState
        {
            public byte MessageSize;
            public byte Control;
            public byte Group;
            public byte CommandType;
            public byte State;
            public byte Checksum;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SicpGetPowerState
        {
            public byte MessageSize;
            public byte Control;
            public byte Group;
            public byte CommandType;
            public byte Checksum;
        };

        /// <summary>
        /// Nine bytes: the header and command type, the light-up flag, one byte per color channel,
        /// then the checksum.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SicpSetLedControl
        {
            public byte MessageSize;
            public byte Control;
            public byte Group;
            public byte CommandType;
            public byte Lightup;
            public byte Red;
            public byte Green;
            public byte Blue;
            public byte Checksum;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SicpGetLedControl
        {
            public byte MessageSize;
            public byte Control;
            public byte Group;
            public byte CommandType;
            public byte Checksum;
        }

        #endregion

        /// <summary>
        /// Copies the struct's marshaled bytes into a new array of exactly Marshal.SizeOf(T) bytes,
        /// for example 5 for SicpGetPowerState. The unmanaged block exists only for the copy and is
        /// freed before returning.
        /// </summary>
        public static byte[] SerializeMsgHdr<T>(T msg)
            where T : struct
        {
            int bufferLength = Marshal.SizeOf(typeof(T));

            byte[] msgbuf = new byte[bufferLength];

            // Allocate a buffer and store the structure in it
            IntPtr pMemData = Marshal.AllocHGlobal(bufferLength);
            Marshal.StructureToPtr(msg, pMemData, true);

            // Copy data from pMemData to msgbuf byte array
            Marshal.Copy(pMemData, msgbuf, 0, bufferLength);

            Marshal.FreeHGlobal(pMemData);
            return msgbuf;
        }

        /// <summary>
        /// Produces the struct bytes followed by the whole payload; a null or empty payload gives
        /// just the struct bytes. For example, SicpHeader (3 bytes) plus a 4-byte payload gives a
        /// 7-byte array.
        /// </summary>
        public static byte[] SerializeMsg<T>(T msg, byte[] payload)
            where T : struct
        {
            int bufferLength = Marshal.SizeOf(typeof(T));

            int payloadLength = 0;
            
            if (payload != null)
            {
                payloadLength = payload.Length;
            }

            // Allocate the message buffer
            byte[] msgbuf = new byte[bufferLength + payloadLength];

            // Allocate a buffer and store the structure in it
            IntPtr pMemData = Marshal.AllocHGlobal(bufferLength);
            Marshal.StructureToPtr(msg, pMemData, true);

            // Copy data from pMemData to msgbuf byte array
            Marshal.Copy(pMemData, msgbuf, 0, bufferLength);
            Marshal.FreeHGlobal(pMemData);

            // Copy the payload over
            if (payloadLength > 0)
            {
                // The payload starts at offset bufferLength, directly after the struct bytes.
                Buffer.BlockCopy(payload, 0, msgbuf, bufferLength, payloadLength);
            }

            return msgbuf;
        }

        /// <summary>
        /// Works like SerializeMsg but appends only payloadLength bytes, starting at payloadOffset;
        /// a null payload forces the length to 0. The offset and length must lie inside payload, or
        /// Buffer.BlockCopy throws.
        /// </summary>
        public static byte[] SerializeMsgPartPayload<T>(T msg, byte[] payload, int payloadOffset, int payloadLength)
            where T : struct
        {
            int bufferLength = Marshal.SizeOf(typeof(T));

            if (payload == null)
            {
                payloadLength = 0;
            }

            // Allocate the message buffer
            byte[] msgbuf = new byte[bufferLength + payloadLength];

            // Allocate a buffer and store the structure in it
            IntPtr pMemData = Marshal.AllocHGlobal(bufferLength);
            Marshal.StructureToPtr(msg, pMemData, true);

            // Copy data from pMemData to msgbuf byte array
            Marshal.Copy(pMemData, msgbuf, 0, bufferLength);
            Marshal.FreeHGlobal(pMemData);

            // Copy the payload over
            if (payloadLength > 0)
            {
                Buffer.BlockCopy(payload, payloadOffset, msgbuf, bufferLength, payloadLength);
            }

            return msgbuf;
        }

        /// <summary>
        /// Fills a struct from the start of data, copying the smallest of dataLen, data.Length and
        /// the struct size, so bytes past the struct are ignored. For example, a 256-byte buffer
        /// with dataLen 6 read as SicpCommand copies 4 bytes.
        /// </summary>
        public static T DeserializeMsgHdr<T>(byte[] data, int dataLen)
            where T : struct
        {
            int bufferLength = Marshal.SizeOf(typeof(T));
            IntPtr pMemData = Marshal.AllocHGlobal(bufferLength);
            
            int length = Math.Min(dataLen, data.Length);
            length = Math.Min(length, bufferLength);
            
            Marshal.Copy(data, 0, pMemData, length);

            T msg = (T)Marshal.PtrToStructure(pMemData, typeof(T));
            Marshal.FreeHGlobal(pMemData);

            return msg;
        }
    }
}

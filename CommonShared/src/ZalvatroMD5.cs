using System;
using System.Text;


namespace CommonShared
{
    /// <summary>
    /// MD5 computed by hand. The output is 16 bytes, in little-endian register order.
    /// </summary>
    public static class ZalvatroMD5
    {
        /// <summary>
        /// message must be non-null. Lengths are held in uint, so the bit count covers messages
        /// below 512 MB.
        /// </summary>
        public static byte[] ComputeMD5(byte[] message)
        {
            // length of message in bytes
            uint origLength = (uint)message.Length;

            // compute number of 512 bit chunks
            uint newLength = ((origLength + 8) >> 6) + 1;
            // Holds only the padding and the length tail, and is read after the message bytes. For
            // example, 3 bytes of input gives one 64-byte block with 61 padding bytes.
            byte[] workingMessage = new byte[(newLength << 6) - origLength];

            // first bit after message = 1 (start end mark)
            workingMessage[0] = 0x80;

            // last 64 bits of last chunk = 64-bit orig message length
            long len = ((long)origLength) << 3;
            for (int i = 0; i < 8; i++)
            {
                // Writes the bit length least significant byte first, as MD5 requires.
                workingMessage[workingMessage.Length - 8 + i] = (byte)len;
                len >>= 8;
            }

            // set up registers for a, b, c, d that will hold intermediate values
            // initialize to defined starting values
            uint a = INIT_A;
            uint b = INIT_B;
            uint c = INIT_C;
            uint d = INIT_D;

            // holds the 16 32-bit values
            uint[] x = new uint[16];

            // loop through message and operate on 512 bit chunks
            for (uint ii = 0; ii < newLength; ii++)
            {
                // Step 1: hash input WORDS into buffer x
                uint idx = ii << 6;
                for (int jj = 0; jj < 64; jj++, idx++)
                {
                    // Assembles 4 bytes into a little-endian word. Each byte enters at the top and
                    // shifts down, so after four steps the first byte is lowest.
                    x[jj >> 2] = (((uint)(idx < origLength ? message[idx]
                           : workingMessage[idx - origLength])) << 24)
                           | (x[jj >> 2] >> 8);
                }

                // Step 2: run four rounds of 16 operations each, 
                //         using hash to mix things up
                uint origA = a;
                uint origB = b;
                uint origC = c;
                uint origD = d;

                for (uint jj = 0; jj < 64; jj++)
                {
                    uint q = (jj >> 4);
                    uint fctn = 0;
                    uint bufferIndex = jj;

                    switch (q)
                    {
                        case 0:
                            {
                                fctn = (b & c) | (~b & d);
                                break;
                            }
                        case 1:
                            {
                                fctn = (b & d) | (c & ~d);
                                // Word order for round 2 is (5j+1) mod 16.
                                bufferIndex = ((bufferIndex << 2) + bufferIndex + 1) & 0x0F;
                                break;
                            }
                        case 2:
                            {
                                fctn = b ^ c ^ d;
                                // Word order for round 3 is (3j+5) mod 16.
                                bufferIndex = ((bufferIndex << 1) + bufferIndex + 5) & 0x0F;
                                break;
                            }
                        case 3:
                            {
                                fctn = c ^ (b | ~d);
                                // Word order for round 4 is 7j mod 16.
                                bufferIndex = (bufferIndex * 7) & 0x0F;
                                break;
                            }
                    }
                    uint tmp = b + RotateLeft(a + fctn +
                                        x[bufferIndex] + TABLE_T[jj],
                                               (int)SHIFT_AMTS[(q << 2) | (jj & 3)]);
                    // Rotating the registers means each step updates the next register in the
                    // order a, d, c, b.
                    a = d;
                    d = c;
                    c = b;
                    b = tmp;
                }

                // Adds the block result to the state going in. The uint addition wraps modulo
                // 2^32, as MD5 expects.
                a += origA;
                b += origB;
                c += origC;
                d += origD;
            }

            // Step 5: Output is in reg a, b, c, d   
            // Convert output to an byte representation    
            byte[] md5 = new byte[16];
            int count = 0;
            for (uint ii = 0; ii < 4; ii++)
            {
                uint regVal = (ii == 0) ? a : ((ii == 1) ? b : ((ii == 2) ? c : d));
                for (int jj = 0; jj < 4; jj++)
                {
                    md5[count++] = (byte)regVal;
                    regVal >>= 8;
                }
            }

            return md5;
        }// MD5

        public static string ToHexString(byte[] b)
        {
            // generate a hex string from a byte array 
            var pt = new StringBuilder();
            for (int i = 0; i < b.Length; i++)
            {
                // Two digits a byte, so bytes below 0x10 keep their leading zero.
                pt.Append(String.Format("{0:X2}", b[i]));
            }
            return pt.ToString();
        }
        #region Private Methods
        // rotate the bits to the left
        private static uint RotateLeft(uint value, int shift)
        {
            var temp = value;
            // shift is always between 4 and 23 here, so neither shift count reaches 32.
            return (temp << shift | temp >> (32 - shift));
        }// rotateLeft
        #endregion

        //TABLE_T
        private static uint[] _TABLE_T;
        public static uint[] TABLE_T
        {
            get
            {
                if (_TABLE_T == null)
                {
                    _TABLE_T = new uint[64];
                    for (int ii = 0; ii < 64; ii++)
                    {
                        // Each entry is floor(2^32 × |sin(i+1)|). The long cast keeps values above
                        // int range from being lost before the narrowing to uint.
                        TABLE_T[ii] = (uint)(long)(Math.Pow(2, 32) *
                                 Math.Abs(Math.Sin(ii + 1)));
                    }// for 
                }
                return _TABLE_T;
            }

        }

        /* some symbolic constants */

        private static uint INIT_A = 0x67452301;
        private static uint INIT_B = 0xefcdab89;
        private static uint INIT_C = 0x98badcfe;
        private static uint INIT_D = 0x10325476;

        // per round shift amounts 4x4=16 values
        private static uint[] SHIFT_AMTS = new uint[] { 7, 12, 17, 22,
                                   5, 9, 14, 20,
                                   4, 11, 16, 23,
                                   6, 10, 15, 21};

    }
}

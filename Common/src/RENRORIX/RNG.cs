using System;
using System.Security.Cryptography;
using RENRORIX.Contracts;

namespace RENRORIX
{
	/// <summary>
	/// Shared random source: all instances share three static shift registers, so every caller
	/// draws from one stream.
	/// </summary>
	public class RNG : IRNG
	{
		protected static RNGCryptoServiceProvider _RngSP;
		private static uint _rA, _rB, _rC;
		protected static bool IsInitialized;
		private static object _LockObj = new object();

		/// <summary>
		/// If not already initialized, it will initialize the RNG object
		/// </summary>
		protected void Initialize()
		{
			// Only called from inside the lock in GetRandom, which is what keeps the one-time
			// seeding from running twice.
			if (!IsInitialized)
			{
				_RngSP = new RNGCryptoServiceProvider();

				byte[] bytes = new byte[4];

				// Non-zero bytes keep each register from starting at all zeros, which would make
				// it stuck at zero when its low bit is never set.
				_RngSP.GetNonZeroBytes(bytes);
				_rA = BitConverter.ToUInt32(bytes, 0);
				_RngSP.GetNonZeroBytes(bytes);
				_rB = BitConverter.ToUInt32(bytes, 0);
				_RngSP.GetNonZeroBytes(bytes);
				_rC = BitConverter.ToUInt32(bytes, 0);

				IsInitialized = true;
			}
		}

		/// <summary>
		/// gets a random in the range of the startingval to endingval.
		/// </summary>
		/// <param name="startingval"></param>
		/// <param name="endingval"></param>
		/// <returns></returns>
		public uint GetRandom(uint startingval, uint endingval)
		{
			// The registers are static and mutated per bit, so every draw for every instance has
			// to run under one lock.
			lock (_LockObj)
			{
				if (!IsInitialized)
				{
					this.Initialize();
				}

				if (startingval == endingval)
				{
					return startingval;
				}

				// Reversed bounds are swapped, so GetRandom(9, 3) returns the same range as
				// GetRandom(3, 9).
				if (startingval > endingval)
				{
					uint tempVal = startingval;
					startingval = endingval;
					endingval = tempVal;
				}

				uint retval;
				int nBits, i;
				// Range is inclusive: 3..9 gives 7 values. For 0..uint.MaxValue this wraps to 0.
				uint nRange = endingval - startingval + 1;

				// Finds the smallest bit count whose power of two covers the range, e.g. 7 values
				// need 3 bits (8 >= 7).
				for (nBits = 0; nBits < 32; ++nBits)
				{
					if (nRange != 0 && (1 << nBits) >= nRange)
					{
						break;
					}
				}

				bool found = false;
				do
				{
					retval = 0;
					for (i = 0; i < nBits; ++i)
					{
						retval <<= 1;
						retval |= RandomBit();
					}
					// Values outside the range are redrawn instead of wrapped, so every value in
					// range is equally likely; with 3 bits and 7 values about one draw in eight is
					// retried.
					if (retval < nRange || nRange == 0)
					{
						found = true;
					}
				} while (!found);

				retval += startingval;
				return retval;
			}
		}

		/// <summary>
		/// Returns a bit of the random
		/// </summary>
		/// <returns></returns>
		private static uint RandomBit()
		{
			// Each register steps once per bit, and the output bit is the XOR of the three low
			// bits.
			if ((_rA & 1) != 0)
			{
				// shift, xor with magic value, and add high bit
				_rA ^= 0xF0400000;
				_rA >>= 1;
				_rA |= 0x80000000;
			}
			else
			{
				_rA >>= 1;
			}

			if ((_rB & 1) != 0)
			{
				// shift, xor with a different magic value, and add high bit 
				_rB ^= 0x78800000;
				_rB >>= 1;
				_rB |= 0x40000000;
			}
			else
			{
				_rB >>= 1;
			}

			if ((_rC & 1) != 0)
			{
				// shift, xor with yet another magic value, and add high bit
				_rC ^= 0x1E000100;
				_rC >>= 1;
				_rC |= 0x10000000;
			}
			else
			{
				_rC >>= 1;
			}

			return (_rA ^ _rB ^ _rC) & 1;
		}
	}
}

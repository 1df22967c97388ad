/*
 * Reversible scrambling: encrypt stores a shift count as element 0 and rotates the bits of the
 * rest, taken as one sequence, right by that count; decrypt reads the count back from element 0
 * and rotates left by it. Strings rotate 16-bit chars, byte arrays 8-bit bytes.
 */
using System;

namespace common
{
	public static class ShiftCryptor
	{
		public static string encrypt(string src, int randomNumberOverride = 0)
		{
			// Reducing modulo 15 maps 17 to 2 and 15 or 30 to 0, which falls back to a random
			// count.
			randomNumberOverride %= 15;

			if(src == null || src.Length == 0)
			{
				return "";
			}

			var srcArr = new char[src.Length + 1];

			if(0 == randomNumberOverride)
			{
				var rand = new Random((int)DateTime.Now.Ticks);
				// Next(1, 15) returns 1 to 14, never 0.
				srcArr[Constants.ZERO] = (char)rand.Next(1, 15);
			}
			else
			{
				srcArr[Constants.ZERO] = (char)randomNumberOverride;
			}

			var temp = new char[src.Length];

			for (var i = 0; i < src.Length; i++)
			{
				temp[i] = src[i];
			}

			cyclicStringShiftRight(ref temp, srcArr[Constants.ZERO]);

			for (var i = 0; i < temp.Length; i++)
			{
				srcArr[i + Constants.ONE] = temp[i];
			}

			return new string(srcArr, Constants.ZERO, srcArr.Length);
		}


		/// <summary>
		/// With count 0 both rotations change nothing, so the output is a zero char followed by src
		/// unchanged.
		/// </summary>
		public static string encryptByZero(string src)
		{
			int randomNumberOverride = 0;
			if(src == null || src.Length == 0)
			{
				return "";
			}

			var srcArr = new char[src.Length + 1];
			srcArr[Constants.ZERO] = (char)randomNumberOverride;
			var temp = new char[src.Length];

			for (var i = 0; i < src.Length; i++)
			{
				temp[i] = src[i];
			}

			cyclicStringShiftRight(ref temp, srcArr[Constants.ZERO]);

			for (var i = 0; i < temp.Length; i++)
			{
				srcArr[i + Constants.ONE] = temp[i];
			}

			return new string(srcArr, Constants.ZERO, srcArr.Length);
		}


		public static byte[] encryptToByteArray(byte[] src, int randomNumberOverride = 0)
		{
			// Byte counts use modulo 7 and random values 1 to 6; null or empty input returns null
			// rather than an empty string.
			randomNumberOverride %= 7;

			if(src == null || src.Length == 0)
			{
				return null;
			}

			var srcArr = new byte[src.Length + 1];

			if(0 == randomNumberOverride)
			{
				var rand = new Random((int)DateTime.Now.Ticks);
				srcArr[Constants.ZERO] = (byte)rand.Next(1, 7);
			}
			else
			{
				srcArr[Constants.ZERO] = (byte)randomNumberOverride;
			}

			var temp = new byte[src.Length];

			for (var i = 0; i < src.Length; i++)
			{
				temp[i] = src[i];
			}

			cyclicStringShiftRight(ref temp, srcArr[Constants.ZERO]);

			for (var i = 0; i < temp.Length; i++)
			{
				srcArr[i + Constants.ONE] = temp[i];
			}

			return srcArr;
		}


		public static string decrypt(string src)
		{
			// A first char above 15 cannot be a count from encrypt, so such input yields an empty
			// string.
			if(src == null || src.Length == 0 || src[Constants.ZERO] > 15)
			{
				return "";
			}

			var temp = new char[src.Length - 1];

			for (var i = 0; i < temp.Length; i++)
			{
				temp[i] = src[i + Constants.ONE];
			}

			cyclicStringShiftLeft(ref temp, src[Constants.ZERO]);

			return new string(temp, Constants.ZERO, temp.Length);
		}

		public static byte[] decryptToByteArray(byte[] src)
		{
			if(src == null || src.Length == 0 || (int)src[Constants.ZERO] > 7)
			{
				return null;
			}

			var temp = new byte[src.Length - 1];

			for (var i = 0; i < temp.Length; i++)
			{
				temp[i] = src[i + Constants.ONE];
			}

			cyclicStringShiftLeft(ref temp, src[Constants.ZERO]);

			return temp;
		}
		/// <summary>
		/// Rotates the whole array right as one bit sequence, element 0 holding the most
		/// significant bits.
		/// </summary>
		public static void cyclicStringShiftRight(ref char[] arr, int shiftingPlaces)
		{
			short byteMask = (short)(1 << shiftingPlaces + 1);
			byteMask--;
			char temp = (char)(arr[arr.Length - 1] & byteMask);
			arr[arr.Length - 1] >>= shiftingPlaces;
			char tmpChr = (char)Constants.ZERO;

			// Walking from the end, each arr[i] is already shifted when arr[i-1]'s low bits are
			// ORed into its top, and arr[i-1] is shifted only after those bits are read.
			for (var i = arr.Length - 1; i >= 1; i--)
			{
				tmpChr = (char)(arr[i - 1] & byteMask);
				tmpChr <<= 16 - shiftingPlaces;
				arr[i] |= tmpChr;
				arr[i - 1] >>= shiftingPlaces;
			}

			temp <<= 16 - shiftingPlaces;
			arr[Constants.ZERO] |= temp;
		}

		public static void cyclicStringShiftRight(ref byte[] arr, int shiftingPlaces)
		{
			// Example, shift 1 on {0x81, 0x01}: mask 3, the last byte's low bit is saved, the loop
			// gives {0x40, 0x80}, then the saved bit goes to the top of byte 0 for {0xC0, 0x80}.
			// The mask keeps s+1 bits, but the extra bit lands past bit 7 and is dropped.
			short byteMask = (short)(1 << shiftingPlaces + 1);
			byteMask--;
			byte temp = (byte)(arr[arr.Length - 1] & byteMask);
			arr[arr.Length - 1] >>= shiftingPlaces;
			byte tmpChr = (byte)Constants.ZERO;

			for (var i = arr.Length - 1; i >= 1; i--)
			{
				tmpChr = (byte)(arr[i - 1] & byteMask);
				tmpChr <<= 8 - shiftingPlaces;
				arr[i] |= tmpChr;
				arr[i - 1] >>= shiftingPlaces;
			}

			temp <<= 8 - shiftingPlaces;
			arr[Constants.ZERO] |= temp;
		}

		public static void cyclicStringShiftLeft(ref byte[] arr, int shiftingPlaces)
		{
			// The mask selects the top shiftingPlaces bits, which move from each next byte to the
			// low end of the one before, and from byte 0 round to the last byte.
			short byteMask = (byte)(1 << (shiftingPlaces + 1));
			byteMask--;
			byteMask <<= 8 - shiftingPlaces;
			byte temp = (byte)(arr[Constants.ZERO] & byteMask);
			arr[Constants.ZERO] <<= shiftingPlaces;
			byte tmpChr = (byte)Constants.ZERO;

			for (var i = 0; i <= arr.Length - Constants.TWO; i++)
			{
				tmpChr = (byte)(arr[i + 1] & byteMask);
				tmpChr >>= 8 - shiftingPlaces;
				arr[i] |= tmpChr;
				arr[i + Constants.ONE] <<= shiftingPlaces;
			}

			temp >>= 8 - shiftingPlaces;
			arr[arr.Length - Constants.ONE] |= temp;
		}

		public static void cyclicStringShiftLeft(ref char[] arr, int shiftingPlaces)
		{
			short byteMask = (byte)(1 << (shiftingPlaces + 1));
			byteMask--;
			byteMask <<= 16 - shiftingPlaces;
			char temp = (char)(arr[Constants.ZERO] & byteMask);
			arr[Constants.ZERO] <<= shiftingPlaces;
			char tmpChr = (char)Constants.ZERO;

			for (var i = 0; i <= arr.Length - Constants.TWO; i++)
			{
				tmpChr = (char)(arr[i + 1] & byteMask);
				tmpChr >>= 16 - shiftingPlaces;
				arr[i] |= tmpChr;
				arr[i + Constants.ONE] <<= shiftingPlaces;
			}

			temp >>= 16 - shiftingPlaces;
			arr[arr.Length - Constants.ONE] |= temp;
		}
	}
}

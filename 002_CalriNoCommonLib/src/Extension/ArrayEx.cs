/*
 * Byte-array helpers for the protocol classes: comparing ranges, finding the null terminator
 * inside a fixed-width text field, allocating a buffer that shrinks when memory is short, and
 * resizing while keeping a prefix. The two shorter CompareTo overloads both hand off to the
 * five-argument one.
 */
using System;
using System.Text;

namespace CalriNo.CommonLib.Extension
{
	public static class ArrayEx
	{
		public static bool CompareTo(byte[] pbCmp1, byte[] pbCmp2)
		{
			if (pbCmp1.Length != pbCmp2.Length)
				return false;
			if (pbCmp1.Length == 0)
				return true;

			return CompareTo(pbCmp1, 0 , pbCmp2, 0, pbCmp1.Length);
		}

		public static bool CompareTo(byte[] pbCmp1, byte[] pbCmp2, int piMaxLength)
		{
			return CompareTo(pbCmp1, 0, pbCmp2, 0, piMaxLength);
		}

		/// <summary>
		/// A negative start becomes 0, and a length of zero or less means the longer array's
		/// length. If both remainders are shorter than the length, they must be equal and only that
		/// many bytes are compared. If just one is shorter, the result is false. Example: two
		/// 5-byte arrays, start 0, length 8 give remainders 5 and 5, so 5 bytes are compared.
		/// </summary>
		public static bool CompareTo(byte[] pbCmp1, int piCmp1Start, byte[] pbCmp2, int piCmp2Start, int piMaxLength)
		{
			if (piMaxLength <= 0)
				piMaxLength = (pbCmp2.Length > pbCmp1.Length) ? pbCmp2.Length : pbCmp1.Length;
			if (piCmp1Start < 0)
				piCmp1Start = 0;
			if (piCmp2Start < 0)
				piCmp2Start = 0;

			if (piCmp1Start >= pbCmp1.Length)
				return false;
			if (piCmp2Start >= pbCmp2.Length)
				return false;

			int iCmp1RemainedLength = (pbCmp1.Length - piCmp1Start);
			int iCmp2RemainedLength = (pbCmp2.Length - piCmp2Start);
			int iCmpLength = piMaxLength;

			if (iCmp1RemainedLength < piMaxLength)
			{
				if (iCmp2RemainedLength < piMaxLength)
				{
					if (iCmp1RemainedLength != iCmp2RemainedLength)
						return false;
					iCmpLength = iCmp1RemainedLength;
				}
				else
					return false;
			}
			else
			{
				if (iCmp2RemainedLength < piMaxLength)
					return false;
			}

			for (int index = 0; index < iCmpLength; index++)
			{
				if (pbCmp1[piCmp1Start + index] != pbCmp2[piCmp2Start + index])
					return false;
			}

			return true;
		}

		public static int ValueLength(this byte[] pbCmp, int piCmpStart, int piLength)
		{
			//Default, unicode
			return ValueLength(pbCmp, piCmpStart, piLength, Encoding.Unicode);
		}

		/// <summary>
		/// Steps through the range one character width at a time: 1 for ASCII, 2 for UTF-16,
		/// otherwise the encoding's maximum. It stops at the first unit whose bytes are all zero
		/// and returns that unit's offset from the start, or piLength if there is none. Example: 41
		/// 00 42 00 00 00 in UTF-16 gives 4.
		/// </summary>
		public static int ValueLength(this byte[] pbCmp, int piCmpStart, int piLength, Encoding poType)
		{
			int iCmpIndex;
			int iBytesOfChar = poType.GetMaxByteCount(1);
			if (poType == Encoding.ASCII)
				iBytesOfChar = 1;
			if (poType == Encoding.Unicode)
				iBytesOfChar = 2;

			for (iCmpIndex = piCmpStart; iCmpIndex < (piCmpStart + piLength); iCmpIndex += iBytesOfChar)
			{
				bool bFound = true;
				for (int i = iCmpIndex; i < (iCmpIndex + iBytesOfChar); i++)
				{
					if (pbCmp[i] != 0)
					{
						bFound = false;
						break;
					}
				}
				if (bFound)
					break;
			}

			if (iCmpIndex >= piCmpStart + piLength)
				return piLength;

			return (iCmpIndex - piCmpStart);
		}

		/// <summary>
		/// Each OutOfMemoryException halves the size and retries, so the array returned may be
		/// shorter than asked for and callers must check its Length. A size of zero gives null.
		/// </summary>
		public static byte[] Create(int piMaximumSize)
		{
			if (piMaximumSize == 0)
				return null;

			byte[] arbyteFileData = null;
			bool bLoop = true;
			do
			{
				try
				{
					bLoop = true;
					arbyteFileData = new byte[piMaximumSize];
				}
				catch (OutOfMemoryException)
				{
					bLoop = false;
					piMaximumSize = piMaximumSize / 2;
				}
			} while (!bLoop) ;

			return arbyteFileData;
		}

		/// need to preserve the first 'n' value
		public static byte[] Resize(byte[] pbyteSrc, int piNewSize, int piPreserveSize)
		{
			if (piPreserveSize > piNewSize)
				piNewSize = piPreserveSize;

			byte[] arbyteOld = null;
			if (piPreserveSize > 0)
			{
				arbyteOld = new byte[piPreserveSize];
				Array.Copy(pbyteSrc, 0, arbyteOld, 0, piPreserveSize);
			}

			byte[] arbyteTarget = new byte[piNewSize];

			if (arbyteOld != null)
				Array.Copy(arbyteOld, 0, arbyteTarget, 0, piPreserveSize);
			return arbyteTarget;
		}

	}
}

/*
 * Static helpers that convert between ulong values, BitArray objects and strings of '0'/'1'
 * characters, each treating index 0 as the least significant bit.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

namespace SurfaceMLService.Utilities
{
    public static class Utility
    {
        /// <summary>
        /// Converts from UInt64 to BitArray
        /// </summary>
        /// <param name="uint64Value">Value to convert</param>
        /// <param name="length">Number of bits to use</param>
        /// <returns></returns>
        public static BitArray UInt64ToBitArray(ulong uint64Value, int length)
        {
            // These bounds keep every shift 1ul << i below 64; a length of 0 yields an empty
            // array.
            if (length > 64)
            {
                throw new ArgumentException("BitArrayToUint64: bits argument must be <= 64");
            }

            if (length < 0)
            {
                throw new ArgumentException("BitArrayToUint64: bits argument must be >= 0");
            }
            
            BitArray bitArr = new BitArray(length);            

            for (int i = 0; i < bitArr.Length; i++)
            {
                // Bit i copies bit i of the value; 6 with length 4 gives [false, true, true,
                // false], and value bits at or above length are dropped.
                bitArr[i] = ((uint64Value & (1ul << i))) != 0;
            }
            return bitArr;
        }


        /// <summary>
        /// Converts a BitArray to UInt64
        /// </summary>
        /// <param name="bitArr">Input array</param>
        /// <returns></returns>
        public static ulong BitArrayToUInt64(BitArray bitArr)
        {
            if (bitArr == null)
            {
                throw new ArgumentNullException("BitArrayToUint64: argument must not be null");
            }

            if (bitArr.Length > 64)
            {
                throw new ArgumentException("BitArrayToUint64: bitArr argument length must be <= 64");
            }

            // CopyTo packs element i into bit i%8 of byte i/8 and leaves unused bytes zero, so
            // [false, true, true] gives byte 0 = 6; BitConverter then reads the bytes in machine
            // order, which on little-endian hardware yields 6.
            byte[] b = new byte[8];
            bitArr.CopyTo(b, 0);
            return BitConverter.ToUInt64(b, 0);
        }


        /// <summary>
        /// Converts a BitArray object to a string
        /// </summary>
        /// <param name="bitArr">Input Bitarray object</param>
        /// <returns></returns>
        public static string BitArrayToString(BitArray bitArr)
        {
            if (bitArr == null)
            {
                throw new ArgumentNullException("BitArrayToUint64: argument must not be null");
            }

            StringBuilder buffer = new StringBuilder();
            // Index 0 is written first, so the text reads least significant bit first: the array
            // for 6 with length 4 becomes "0110".
            for (int i = 0; i < bitArr.Length; i++)
            {
                buffer.Append(bitArr[i] ? "1" : "0");
            }

            return buffer.ToString();
        }


        /// <summary>
        /// Converts a string to BitArray
        /// </summary>
        /// <param name="bitStr">Input</param>
        /// <param name="length">Number of bits to use</param>
        /// <returns></returns>
        public static BitArray StringToBitArray(string bitStr, int length)
        {
            if (bitStr == null)
            {
                throw new ArgumentNullException("StringToBitArray: argument must not be null");
            }

            // Digits and spaces pass this check, but only '1' sets a bit; any other digit or a
            // space reads as false.
            if (!Regex.IsMatch(bitStr, "^[0-9 ]+$"))
            {
                throw new ArgumentException("StringToBitArray: bitStr argument must contain only numbers");
            }

            BitArray bitArr = new BitArray(length);

            // Reads one character per bit from the start; characters beyond length are ignored,
            // and a string shorter than length throws IndexOutOfRangeException.
            for (int i = 0; i < bitArr.Length; i++)
            {
                bitArr[i] = bitStr[i] == '1';
            }
            return bitArr;
        }
    }
}

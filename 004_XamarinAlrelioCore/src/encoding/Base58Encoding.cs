/*
 * Converts bytes to and from base-58 text by treating the array as one unsigned number. BigInteger
 * reads and writes the bytes little-endian, so the last array byte is the most significant, and
 * address adds a '1' for each trailing zero byte.
 */
using System;
using System.Numerics;

namespace XamarinAlrelioCore.encoding
{
    public class Base58Encoding
    {
        private static char[] ALPHABET = "123456789ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz".ToCharArray();
        private const int MaxAddressLength = 34;

        public static string encode(byte[] input)
        {
            if (input == null || input.Length == 0)
            {
                return "";
            }

            // Example: {58} is the value 58, which divides into digits 1 then 0 and encodes as
            // "21".
            BigInteger value = new BigInteger(input, isUnsigned: true);

            BigInteger radix = new BigInteger(58);
            BigInteger remainder = 0;
            string b58 = "";

            while (!value.IsZero)
            {
                value = BigInteger.DivRem(value, radix, out remainder);
                b58 = ALPHABET[(int)remainder] + b58;
            }

            return b58;
        }

        public static string encode(byte[] input, int olen)
        {
            string b58 = encode(input);

            if (String.IsNullOrEmpty(b58))
            {
                return b58;
            }

            // Pads on the left with '1', the zero digit, up to olen characters; a longer result is
            // left as it is.
            while (b58.Length < olen)
            {
                b58 = ALPHABET[0] + b58;
            }

            return b58;
        }

        public static string address(byte[] input)
        {
            string b58 = encode(input);

            if (String.IsNullOrEmpty(b58))
            {
                return b58;
            }

            int bi = input.Length - 1;

            // bi stops above 0, so input[0] is never counted: {1, 0} encodes as "2" and gains one
            // '1' to give "12".
            while (bi > 0 && input[bi] == 0)
            {
                b58 = "1" + b58;
                bi--;
            }

            return b58;
        }

        public static byte[] decode(string input)
        {
            BigInteger value = 0;

            foreach (char c in input)
            {
                value = value * 58 + Array.IndexOf(ALPHABET, c);
            }

            return value.ToByteArray(isUnsigned: true);
        }

        public static string test(byte[] data)
        {
            BigInteger value = new BigInteger(data);
            return value.ToString();
        }
    }
}

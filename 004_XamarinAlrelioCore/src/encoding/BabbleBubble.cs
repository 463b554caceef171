/*
 * Turns a byte array into a pronounceable string of alternating vowels and consonants framed by
 * 'x', and folds a running checksum A into the vowels. For example, an empty array gives "xexax".
 */
using System;
using System.Text;

namespace XamarinAlrelioCore.encoding
{
    public class BabbleBubble
    {
        private static readonly String vowels = "aeiouy";
        private static readonly String consonants = "bcdfghklmnprstvzx";

        public static string Convert(byte[] bytes)
        {
            int A = 1;
            int F = 1 + bytes.Length / 2;
            StringBuilder T = new StringBuilder();

            T.Append(consonants[16]);
            for (int I = 0; I < F; I++)
            {
                // A full byte pair emits five letters and a dash and updates A. The last group
                // encodes a leftover odd byte, or, for even lengths, only the checksum.
                if (I + 1 < F || bytes.Length % 2 == 1)
                {
                    T.Append(vowels[(((bytes[2 * I] >> 6) & 3) + A) % 6]);
                    T.Append(consonants[(bytes[2 * I] >> 2) & 15]);
                    // The low two bits of the byte are offset by A/6, which stays within 0 to 5.
                    T.Append(vowels[((bytes[2 * I] & 3) + (A / 6)) % 6]);
                    if (I + 1 < F)
                    {
                        T.Append(consonants[(bytes[2 * I + 1] >> 4) & 15]);
                        T.Append("-");
                        T.Append(consonants[bytes[2 * I + 1] & 15]);
                        A = ((A * 5) + (bytes[2 * I] * 7) + bytes[2 * I + 1]) % 36;
                    }
                }
                else
                {
                    T.Append(vowels[A % 6]);
                    T.Append(consonants[16]);
                    T.Append(vowels[A / 6]);
                }
            }
            T.Append(consonants[16]);
            return T.ToString();
        }
    }
}

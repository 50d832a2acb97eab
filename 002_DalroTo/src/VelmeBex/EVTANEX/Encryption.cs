/*
 * Turns a string into Base64 text and back by running 32 rounds over 8-byte blocks under the fixed
 * key in _key; Decrypt runs Encrypt's rounds in reverse order and then strips the bytes Encrypt
 * appended. Both methods split each block into two 32-bit halves with BitConverter, so they agree
 * only under the same byte order.
 */
using System;
using System.Text;

namespace DalroTo.VelmeBex.EVTANEX
{
    public static class Encryption
    {
        private static readonly uint[] _key = new uint[] { 0x00000001, 0x00000002, 0x00000003, 0x00000004 };
        private const uint ulKeyDelta = 524422833u;

        public static string Decrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            byte[] data = Convert.FromBase64String(value);

            // Encrypt always emits whole 8-byte blocks; any other length returns empty instead of
            // decrypting.
            if (data.Length % 8 != 0) return string.Empty;

            uint v0 = 0, v1 = 0;
            ulong sum;

            for (int pos = 0; pos <= data.Length - 8; pos += 8)
            {
                sum = 16781530656;

                v0 = BitConverter.ToUInt32(data, pos);
                v1 = BitConverter.ToUInt32(data, pos + 4);
                {
                    for (int i = 0; i < 32; i++)
                    {
                        v1 -= (v0 << 4 ^ v0 >> 5) + v0 ^ (uint)sum + _key[sum >> 11 & 3];
                        sum -= ulKeyDelta;
                        v0 -= (v1 << 4 ^ v1 >> 5) + v1 ^ (uint)sum + _key[sum & 3];
                    }
                    // for simplicity we cast sum to uint (it always contains the lower 32 bit anyway)
                }
                Array.Copy(BitConverter.GetBytes(v0), 0, data, pos, 4);
                Array.Copy(BitConverter.GetBytes(v1), 0, data, pos + 4, 4);
            }
            // Example: "ab" is 4 UTF-16 bytes; Encrypt adds 2 zero bytes and 2 pad bytes of value
            // 2, giving 8, so here 8 - 2 - 2 = 4 bytes remain.
            byte[] buf = new byte[data.Length - data[data.Length - 1] - 2];
            Array.Copy(data, buf, buf.Length);

            return System.Text.Encoding.Unicode.GetString(buf);
        }

        public static string Encrypt(string Password)
        {
            if (string.IsNullOrEmpty(Password))
                return string.Empty;

            byte[] source = System.Text.Encoding.Unicode.GetBytes(Password);
            byte[] buf = new byte[source.Length + 2];
            Array.Copy(source, buf, source.Length);

            // padlen runs from 1 to 8: 6 bytes give 2, and 8 bytes give 8, a whole extra block, so
            // the last byte always holds the pad length.
            byte padlen = (byte)(8 - ((buf.Length + 8) % 8));
            uint v0 = 0, v1 = 0;
            uint sum;

            byte[] data = new byte[buf.Length + padlen];

            Array.Copy(buf, data, buf.Length);

            for (int i = buf.Length; i < data.Length; i++)
                data[i] = padlen;

            for (int pos = 0; pos <= data.Length - 8; pos += 8)
            {
                sum = 0x0;

                v0 = BitConverter.ToUInt32(data, pos);
                v1 = BitConverter.ToUInt32(data, pos + 4);

                for (uint i = 0; i < 32; i++)
                {
                    // + binds tighter than ^, so this is (shift mix + v1) XOR (sum + key word);
                    // the key word comes from sum's low two bits here and from bits 11 and 12 for
                    // v1.
                    v0 += (v1 << 4 ^ v1 >> 5) + v1 ^ sum + _key[sum & 3];
                    sum += ulKeyDelta;
                    v1 += (v0 << 4 ^ v0 >> 5) + v0 ^ sum + _key[sum >> 11 & 3];
                }
                Array.Copy(BitConverter.GetBytes(v0), 0, data, pos, 4);
                Array.Copy(BitConverter.GetBytes(v1), 0, data, pos + 4, 4);
            }
            return Convert.ToBase64String(data);
        }
    }
}

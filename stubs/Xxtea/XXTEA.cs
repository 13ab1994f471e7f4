/*
 * Stands in for the XXTEA library (no registry serves it): the Corrected Block TEA cipher
 * (Wheeler and Needham, delta 0x9E3779B9) written from the published algorithm. Bytes become
 * little-endian words; encryption appends the original length as the last word so decryption
 * recovers the exact bytes. The key is 16 bytes (shorter keys zero-padded, longer cut).
 */
using System;

namespace Xxtea
{
	public static class XXTEA
	{
		const uint Delta = 0x9E3779B9;

		public static byte[] Encrypt(byte[] data, byte[] key)
		{
			if (data.Length == 0)
				return data;
			uint[] v = ToWords(data, true);
			Encode(v, ToWords(FixKey(key), false));
			return ToBytes(v, v.Length * 4);
		}

		public static byte[] Decrypt(byte[] data, byte[] key)
		{
			if (data.Length == 0)
				return data;
			uint[] v = ToWords(data, false);
			if (v.Length < 2)
				return null;
			Decode(v, ToWords(FixKey(key), false));
			int max = (v.Length - 1) * 4;
			uint length = v[v.Length - 1];
			if (length > max || length < max - 3)
				return null;
			return ToBytes(v, (int)length);
		}

		static uint MX(uint sum, uint y, uint z, int p, uint e, uint[] k)
		{
			return (((z >> 5) ^ (y << 2)) + ((y >> 3) ^ (z << 4))) ^ ((sum ^ y) + (k[(p & 3) ^ e] ^ z));
		}

		static void Encode(uint[] v, uint[] k)
		{
			int n = v.Length;
			int rounds = 6 + 52 / n;
			uint sum = 0;
			uint z = v[n - 1];
			uint y;
			while (rounds-- > 0)
			{
				sum += Delta;
				uint e = (sum >> 2) & 3;
				int p;
				for (p = 0; p < n - 1; p++)
				{
					y = v[p + 1];
					z = v[p] += MX(sum, y, z, p, e, k);
				}
				y = v[0];
				z = v[n - 1] += MX(sum, y, z, p, e, k);
			}
		}

		static void Decode(uint[] v, uint[] k)
		{
			int n = v.Length;
			int rounds = 6 + 52 / n;
			uint sum = (uint)rounds * Delta;
			uint y = v[0];
			uint z;
			while (rounds-- > 0)
			{
				uint e = (sum >> 2) & 3;
				int p;
				for (p = n - 1; p > 0; p--)
				{
					z = v[p - 1];
					y = v[p] -= MX(sum, y, z, p, e, k);
				}
				z = v[n - 1];
				y = v[0] -= MX(sum, y, z, p, e, k);
				sum -= Delta;
			}
		}

		static byte[] FixKey(byte[] key)
		{
			byte[] fixedKey = new byte[16];
			Array.Copy(key, fixedKey, Math.Min(key.Length, 16));
			return fixedKey;
		}

		static uint[] ToWords(byte[] data, bool appendLength)
		{
			int count = (data.Length + 3) / 4;
			uint[] words = new uint[appendLength ? count + 1 : count];
			for (int i = 0; i < data.Length; i++)
				words[i >> 2] |= (uint)data[i] << ((i & 3) << 3);
			if (appendLength)
				words[count] = (uint)data.Length;
			return words;
		}

		static byte[] ToBytes(uint[] words, int length)
		{
			byte[] bytes = new byte[length];
			for (int i = 0; i < length; i++)
				bytes[i] = (byte)(words[i >> 2] >> ((i & 3) << 3));
			return bytes;
		}
	}
}

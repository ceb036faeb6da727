/// <summary>
/// Transforms data in place and returns the same array. Each byte is XORed with key[1], the
/// previous input byte plus 3, and one byte of a linear congruential generator seeded from the key
/// and the data length.
/// </summary>
internal static class StringScrambler
{
	public static byte[] Unscramble(byte[] key, byte[] data)
	{
		byte salt = key[1];
		int length = data.Length;
		byte previous = (byte)((length + 11) ^ (salt + 7));
		uint seed = (key[0] | ((uint)key[2] << 8)) + ((uint)previous << 3);
		ushort random = 0;
		for (int i = 0; i < length; i++)
		{
			if ((i & 1) == 0)
			{
				seed = seed * 214013u + 2531011u;
				random = (ushort)(seed >> 16);
			}
			byte mask = (byte)random;
			random >>= 8;
			byte current = data[i];
			data[i] = (byte)(current ^ salt ^ (previous + 3) ^ mask);
			previous = current;
		}
		return data;
	}
}

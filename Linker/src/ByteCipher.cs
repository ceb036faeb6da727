/// <summary>
/// Rewrites _cypher in place and returns the same array, and seed needs at least three bytes. A
/// linear congruential generator seeded from seed bytes 0 and 2 and the length gives two keystream
/// bytes per step, mixed with seed byte 1 and the previous input byte.
/// </summary>
internal static class ByteCipher
{
    public static byte[] ApplyKeystream(byte[] seed, byte[] _cypher)
    {
        byte xor_key = seed[1];
        int count = _cypher.Length;
        byte nMod = (byte)(count + 11 ^ xor_key + 7);
        uint seed_num = (uint)((seed[0] | (seed[2] << 8)) + (nMod << 3));

        ushort high = 0;
        for (int i = 0; i < count; i++)
        {
            if ((i & 1) == 0)
            {
                seed_num = seed_num * 214013 + 2531011;
                high = (ushort)(seed_num >> 16);
            }
            byte lowbit = (byte)high;
            high = (ushort)(high >> 8);
            var tmpVal = _cypher[i];
            _cypher[i] = (byte)(tmpVal ^ xor_key ^ (nMod + 3) ^ lowbit);
            nMod = tmpVal;
        }

        return _cypher;
    }
}

/*
 * Turns an integer id into a string read from an embedded resource stream and caches each result.
 * DecodeString seeks to an offset derived from the id, reads an optional per-entry key, a flagged
 * size word and the payload, then applies StringScrambler.Unscramble, an optional mix with the
 * public key token, and Decompress. All callers share one lock, one static reader and one state
 * value, which decides which steps run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class ResourceDecoder
{
	private static BinaryReader reader;

	private static byte[] sharedKey;

	private static short sharedKeyLength;

	private static int state;

	private static byte[] publicKeyToken;

	/// <summary>
	/// Once 90 entries are cached, DecodeString closes the reader and drops the key material; a
	/// later cache miss finds reader null and opens the stream again.
	/// </summary>
	private static readonly Dictionary<int, string> cache = new Dictionary<int, string>(90);

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string DecodeString(int id)
	{
		lock (cache)
		{
			while (true)
			{
				string text;
				if (cache.TryGetValue(id, out text))
				{
					return text;
				}
				// Setup runs once per reader lifetime: it opens the resource, reads the key
				// header, and derives state from a check of the caller's stack frame.
				if (reader == null)
				{
					Assembly assembly = Assembly.GetExecutingAssembly();
					state = 1610370;
					Stream manifestResourceStream = assembly.GetManifestResourceStream("\u2006\u2000\u2002\u2007\u200a\u2004\u2009\u200a\u200a\u2003\u2005");
					int depth = 1;
					StackTrace stackTrace = new StackTrace(depth, false);
					state ^= 6470 | depth;
					depth--;
					StackFrame frame = stackTrace.GetFrame(depth);
					MethodBase methodBase = frame == null ? null : frame.GetMethod();
					state ^= depth + 128;
					Type type = methodBase == null ? null : methodBase.DeclaringType;
					if (frame == null)
					{
						state ^= 219315;
					}
					bool flag = type == typeof(RuntimeMethodHandle);
					state ^= 160;
					if (!flag)
					{
						flag = type == null;
						if (flag)
						{
							state ^= 219283;
						}
					}
					if (flag == (stackTrace != null))
					{
						state ^= 32;
					}
					state ^= 6502 | (depth + 1);
					reader = new BinaryReader(manifestResourceStream);
					// A nonzero first word is the length of one key that every entry shares. A
					// zero first word means a second word gives a fixed key length for each entry,
					// and -1 means each entry stores its own length.
					short keyLength = (short)(reader.ReadInt16() ^ -15542);
					if (keyLength == 0)
					{
						sharedKeyLength = (short)(reader.ReadInt16() ^ 25155);
					}
					else
					{
						sharedKey = reader.ReadBytes(keyLength);
					}
					AssemblyName an;
					try
					{
						an = assembly.GetName();
					}
					catch
					{
						an = new AssemblyName(assembly.FullName);
					}
					publicKeyToken = an.GetPublicKeyToken();
					if (publicKeyToken != null && publicKeyToken.Length == 0)
					{
						publicKeyToken = null;
					}
					state = (state & 268435314) ^ 6788;
				}
				// The offset is the id XORed with a constant; the same offset also salts the
				// length and size words.
				int position = id ^ 940481321;
				reader.BaseStream.Position = position;
				byte[] buffer;
				if (sharedKey != null)
				{
					buffer = sharedKey;
				}
				else
				{
					short length;
					if (sharedKeyLength == -1)
					{
						length = (short)(reader.ReadInt16() ^ -3031 ^ position);
					}
					else
					{
						length = sharedKeyLength;
					}
					if (length == 0)
					{
						buffer = null;
					}
					else
					{
						buffer = reader.ReadBytes(length);
					}
				}
				int size = reader.ReadInt32() ^ position ^ (-2062754920 ^ 563157797);
				// A size of -2 marks a redirect: the next four bytes, reordered and XORed, give a
				// new id, and the loop restarts with that id, checking the cache first.
				if (size == -2)
				{
					byte[] redirect = reader.ReadBytes(4);
					id = (redirect[2] | (redirect[3] << 16) | (redirect[0] << 8) | (redirect[1] << 24)) ^ 1533165379;
					continue;
				}
				// Bit 31 marks one-byte characters, bit 30 marks compressed data, and the low 30
				// bits are the payload length.
				bool isAnsi = (size & int.MinValue) != 0;
				bool isCompressed = (size & 0x40000000) != 0;
				size &= 1073741823;
				byte[] data = StringScrambler.Unscramble(buffer, reader.ReadBytes(size));
				if ((publicKeyToken != null) == (state == 1607814))
				{
					for (int i = 0; i < size; i++)
					{
						byte tokenByte = publicKeyToken[i & 7];
						tokenByte = (byte)((tokenByte << 3) | (tokenByte >> 5));
						data[i] = (byte)(data[i] ^ tokenByte);
					}
				}
				int check = state - 12;
				byte[] output;
				int outputLength;
				if (!isCompressed)
				{
					output = data;
					outputLength = size;
				}
				else
				{
					// A compressed payload begins with its unpacked length in four reordered
					// bytes, so Decompress starts reading at offset 4.
					outputLength = data[2] | (data[0] << 16) | (data[3] << 8) | (data[1] << 24);
					output = new byte[outputLength];
					Decompress(data, 4, output);
				}
				if (isAnsi && check == 1607802)
				{
					char[] chars = new char[outputLength];
					for (int k = 0; k < outputLength; k++)
					{
						chars[k] = (char)output[k];
					}
					text = new string(chars);
				}
				else
				{
					text = Encoding.Unicode.GetString(output, 0, output.Length);
				}
				check += (127 + (check & 3)) << 5;
				// If the state check fails, the text is replaced by a hexadecimal number computed
				// from id and size.
				if (check != 1611930)
				{
					text = ((id + size) ^ 936568 ^ (check & 1293)).ToString("X");
				}
				text = string.Intern(text);
				cache.Add(id, text);
				if (cache.Count == 90)
				{
					reader.Close();
					reader = null;
					publicKeyToken = null;
					sharedKey = null;
				}
				return text;
			}
		}
	}

	/// <summary>
	/// Expands the payload: each flag byte governs the next eight items. A set bit marks a two-byte
	/// back-reference holding a 6-bit count plus 3 and a 10-bit distance; a clear bit marks a
	/// literal byte. The method returns -1 when a reference points before the start of the output,
	/// which leaves the output only partly filled.
	/// </summary>
	private static int Decompress(byte[] inData, int inPos, byte[] outData)
	{
		int outPos = 0;
		int flags = 0;
		int bit = 128;
		int outLength = outData.Length;
		while (outPos < outLength)
		{
			// bit starts at 128, so the first shift makes it 256 and a flag byte is loaded before
			// any item is read.
			if ((bit = bit << 1) == 256)
			{
				bit = 1;
				flags = inData[inPos++];
			}
			if ((flags & bit) != 0)
			{
				int count = (inData[inPos] >> 2) + 3;
				int distance = ((inData[inPos] << 8) | inData[inPos + 1]) & 0x3FF;
				inPos += 2;
				int source = outPos - distance;
				if (source < 0)
				{
					return -1;
				}
				while ((count = count - 1) >= 0 && outPos < outLength)
				{
					outData[outPos++] = outData[source++];
				}
			}
			else
			{
				outData[outPos++] = inData[inPos++];
			}
		}
		return 0;
	}
}

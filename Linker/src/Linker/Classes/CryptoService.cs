/*
 * Encrypts a UTF-8 string with Rijndael in CBC mode with PKCS7 padding and returns Base64 text,
 * and Decrypt turns that text back into the string. Key and IV are ASCII strings whose lengths set
 * KeySize and BlockSize, so both calls must get the same key and iv strings. Private helpers
 * convert bytes to and from uppercase two-digit hex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;

using LinkerUserSettings;

namespace Linker.Classes
{
    public class CryptoService : ICryptoService
    {
        /// <summary>
        /// Only data may be empty. An empty string still gives one full padded block, which is 24
        /// Base64 characters with a 16-character iv.
        /// </summary>
        public string Encypt(string data, string key, string iv)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            if (string.IsNullOrEmpty(key))
                throw new ArgumentException("Invalid key.", "key");

            if (string.IsNullOrEmpty(iv))
                throw new ArgumentException("Invalid initial vector.", "iv");

            string encryptedText = null;

            SymmetricAlgorithm cryptoAlgorithm = null;
            ICryptoTransform cryptoTransform = null;
            MemoryStream memoryStream = null;
            CryptoStream cryptoStream = null;
            try
            {
                cryptoAlgorithm = new RijndaelManaged();
                // The key length in characters sets the key size: 16, 24 or 32 characters give
                // 128, 192 or 256 bits. A length Rijndael doesn't support throws
                // CryptographicException here, and the iv length sets the block size the same way.
                cryptoAlgorithm.KeySize = key.Length * 8;
                cryptoAlgorithm.BlockSize = iv.Length * 8;
                // ASCII gives one byte per character and turns non-ASCII characters into '?', so
                // the byte count matches the size set above.
                cryptoAlgorithm.Key = System.Text.Encoding.ASCII.GetBytes(key);
                cryptoAlgorithm.IV = System.Text.Encoding.ASCII.GetBytes(iv);
                cryptoAlgorithm.Mode = CipherMode.CBC;
                cryptoAlgorithm.Padding = PaddingMode.PKCS7;

                cryptoTransform = cryptoAlgorithm.CreateEncryptor(cryptoAlgorithm.Key, cryptoAlgorithm.IV);
                memoryStream = new MemoryStream();
                cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write);
                byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(data);

                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                cryptoStream.Flush();
                // FlushFinalBlock pads and writes the last block. Flush alone leaves that block
                // buffered.
                cryptoStream.FlushFinalBlock();

                // The ciphertext is a whole number of blocks: with a 128-bit block, 5 bytes of
                // text become 16 and 16 bytes become 32.
                byte[] cipherText = memoryStream.ToArray();
                encryptedText = EncodeTo64(cipherText);
            }
            finally
            {
                // Disposal runs innermost first and also runs on exceptions. Clear releases the
                // algorithm and its key material.
                if (cryptoStream != null)
                    cryptoStream.Dispose();
                if (memoryStream != null)
                    memoryStream.Dispose();
                if (cryptoTransform != null)
                    cryptoTransform.Dispose();
                if (cryptoAlgorithm != null)
                    cryptoAlgorithm.Clear();
            }

            return encryptedText;
        }

        /// <summary>
        /// key and iv aren't checked here, so they must be non-null and the same strings given to
        /// Encypt. Invalid Base64 in data throws FormatException from DecodeFrom64.
        /// </summary>
        public string Decrypt(string data, string key, string iv)
        {
            if (string.IsNullOrEmpty(data))
                throw new ArgumentException("Invalid data.", "data");

            byte[] dataBytes = DecodeFrom64(data);
            if (dataBytes == null) throw new ArgumentException("Encoding failed", "data");
            
            string text = null;
            SymmetricAlgorithm cryptoAlgorithm = null;
            ICryptoTransform cryptoTransform = null;
            MemoryStream memoryStream = null;
            CryptoStream cryptoStream = null;
            StreamReader streamReader = null;
            try
            {
                cryptoAlgorithm = new RijndaelManaged();
                cryptoAlgorithm.KeySize = key.Length * 8;
                cryptoAlgorithm.BlockSize = iv.Length * 8;
                cryptoAlgorithm.Key = System.Text.Encoding.ASCII.GetBytes(key);
                cryptoAlgorithm.IV = System.Text.Encoding.ASCII.GetBytes(iv);
                cryptoAlgorithm.Mode = CipherMode.CBC;
                cryptoAlgorithm.Padding = PaddingMode.PKCS7;

                cryptoTransform = cryptoAlgorithm.CreateDecryptor(cryptoAlgorithm.Key, cryptoAlgorithm.IV);
                memoryStream = new MemoryStream(dataBytes);
                cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Read);
                streamReader = new StreamReader(cryptoStream, System.Text.Encoding.UTF8);
                // Reading to the end strips the PKCS7 padding. A wrong key or iv usually makes
                // this step throw CryptographicException; otherwise it yields garbled text.
                text = streamReader.ReadToEnd();
            }
            finally
            {
                if (streamReader != null)
                    streamReader.Dispose();
                if (cryptoStream != null)
                    cryptoStream.Dispose();
                if (memoryStream != null)
                    memoryStream.Dispose();
                if (cryptoTransform != null)
                    cryptoTransform.Dispose();
                if (cryptoAlgorithm != null)
                    cryptoAlgorithm.Clear();
            }

            return text;
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte, so {0x0A, 0xFF} gives "0AFF".
        /// </summary>
        private string ByteArrayToString(byte[] input)
        {
            StringWriter encodedText = new StringWriter();

            for (int i = 0; i < input.Length; i++)
                encodedText.Write("{0:X2}", input[i]);

            return encodedText.ToString();
        }

        private byte[] StringToByteArray(string text)
        {
            // An odd length drops the last character, so "0AF" yields {0x0A}. A pair that isn't
            // hex throws FormatException.
            int numberChars = text.Length / 2;

            byte[] resultBytes = new byte[numberChars];

            for (int i = 0; i < numberChars; i++)
            {
                int readIndex = i * 2;
                resultBytes[i] = byte.Parse(text.Substring(readIndex, 2), System.Globalization.NumberStyles.HexNumber);
            }

            return resultBytes;
        }

        public string EncodeTo64(byte[] toEncodeAsBytes)
        {
            string returnValue = System.Convert.ToBase64String(toEncodeAsBytes);
            return returnValue;
        }

        public byte[] DecodeFrom64(string encodedData)
        {
            byte[] encodedDataAsBytes = System.Convert.FromBase64String(encodedData);
            return encodedDataAsBytes;
        }
    }
}

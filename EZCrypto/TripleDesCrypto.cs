/*
 * Encrypts and decrypts byte arrays, memory streams, files and strings with TripleDES, using a
 * 16-byte key built from a string in the constructor and the public IV array. Every byte and
 * stream overload passes its data to Encrypt(MemoryStream) or Decrypt(MemoryStream), which push it
 * through a CryptoStream into a fresh MemoryStream. The file overloads stream 100-byte chunks
 * instead. The string overloads wrap the byte path in UTF-8 and Base64 conversion. Key and IV are
 * shared state read at each call, so output decrypts only with an instance holding the same key
 * bytes and IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace EZCrypto
{
    /// <summary>
    /// A simple strong encryption key class. 128-bit. 
    /// Uses TripleDES. 
    /// To use, generate a string in your code from a pass phrase using your own methods. 
    /// Flag it as Private and Const. 
    /// </summary>
    public class TripleDesCrypto
    {
        // Fields
        private byte[] encKey;
        /// <summary>
        /// Read on each Encrypt and Decrypt call, so replacing it changes the IV used by later
        /// calls; the constructor fills it with the bytes 0 through 15.
        /// </summary>
        public byte[] IV;   // InitVector
        #region Private properties
        private string Key
        {
            // Decodes all 16 bytes, padding included, so the key "secret" reads back as those six
            // letters followed by ten '\0' characters.
            get { return System.Text.Encoding.UTF8.GetString(encKey); }
            set { setKey(value); }
        }
        private string InitVector
        {
            get { return System.Text.Encoding.UTF8.GetString(IV); }
            set { setIV(value); }
        }
        #endregion

        public TripleDesCrypto(string key)
        {
            setKey(key);
            setDefaultIV();
        }

        /// <param name="key">
        /// Key is cut to 16 characters and zero-padded to 128 bit
        /// </param>
        private void setKey(string key){
            // The key is always 16 bytes, which TripleDES treats as a two-key variant; a 6-byte
            // key such as "secret" leaves bytes 6 to 15 zero.
            encKey = new byte[16];
            for (int i = 0; i < 16; i++)
                encKey[i] = 0x00;
            // The cut counts characters, not bytes, so 16 characters whose UTF-8 form exceeds 16
            // bytes make CopyTo throw ArgumentException.
            if (key.Length > 16)
                key = key.Substring(0, 16);
            System.Text.Encoding.UTF8.GetBytes(key).CopyTo(encKey, 0);
        }
        /// <summary>
        /// Set the init vector
        /// </summary>
        /// <param name="initVector">
        /// Initvector can have 8 byte length only
        /// </param>
        private void setIV(string initVector) {
            IV = new byte[16];
            for (int i = 0; i < 16; i++)
                IV[i] = 0x00;
            // Bytes past the encoded string stay zero; a string longer than 16 UTF-8 bytes makes
            // CopyTo throw.
            System.Text.Encoding.UTF8.GetBytes(initVector).CopyTo(IV, 0);
        }
        /// <summary>
        /// Default Init Vector
        /// </summary>
        private void setDefaultIV()
        {
            IV = new byte[16];
            for (int i = 0; i < 16; i++)
                IV[i] = (byte)i;
        }

        /// <summary>
        /// Encryption routines
        /// </summary>
        /// <param name="inStream"> Input memory stream</param>
        /// <returns> Encrypted memory stream </returns>
        public MemoryStream Encrypt(MemoryStream inStream)
        {
            MemoryStream outStream = new MemoryStream();
            TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider();
            CryptoStream encStream = new CryptoStream(outStream, tripleDes.CreateEncryptor(encKey, IV), CryptoStreamMode.Write);
            // Writes the whole buffer of inStream regardless of its Position.
            encStream.Write(inStream.ToArray(), 0, inStream.ToArray().Length);
            // Emits the last padded block, which would otherwise be missing from outStream; with
            // the default PKCS7 padding, 5 input bytes become 8 output bytes and 8 become 16.
            encStream.FlushFinalBlock();
            // Closing the CryptoStream also closes outStream, so callers can still call ToArray on
            // the result but cannot read or seek it.
            encStream.Close();
            return outStream;
        }
        public MemoryStream Encrypt(byte[] inData,int index,int count)
        {
            // This MemoryStream exposes only the count bytes starting at index, so ToArray in
            // Encrypt(MemoryStream) encrypts just that slice.
            MemoryStream inStream = new MemoryStream(inData, index, count);
            return Encrypt(inStream);
        }
        public MemoryStream Encrypt(byte[] inData)
        { 
            MemoryStream inStream = new MemoryStream(inData);
            return Encrypt(inStream);
        }
        public byte[] EncryptToByte(byte[] inData)
        {
            return Encrypt(new MemoryStream(inData)).ToArray();
        }
        public void Encrypt(string inFilePath, string outFilePath)
        {
            using FileStream fin = new FileStream(inFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using FileStream fout = new FileStream(outFilePath, FileMode.Create, FileAccess.Write, FileShare.Read);
            byte[] buffer = new byte[100];
            long bytesRead = 0;
            long totalLength = fin.Length;
            int len;
            TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider();
            CryptoStream encStream = new CryptoStream(fout, tripleDes.CreateEncryptor(encKey, IV), CryptoStreamMode.Write);
            // Reads up to 100 bytes per pass until the length measured at the start has been
            // consumed; the CryptoStream buffers partial blocks between writes.
            while (bytesRead < totalLength)
            {
                len = fin.Read(buffer, 0, buffer.Length);
                encStream.Write(buffer, 0, len);
                bytesRead = bytesRead + len;
            }
            // Close writes the final padded block and also closes fout.
            encStream.Close();
            fin.Close();
            fout.Close();
        }
        public string Encrypt(string inString)
        {
            // Ciphertext is arbitrary bytes, so it is returned as Base64; "hello" gives 8
            // ciphertext bytes and a 12-character string.
            MemoryStream enc = Encrypt(System.Text.Encoding.UTF8.GetBytes(inString));
            return Convert.ToBase64String(enc.ToArray());
        }
        /// <summary>
        /// Decryption routines
        /// </summary>
        /// <param name="inStream"> Input memory stream</param>
        /// <returns> Decrypted memory stream </returns>
        public MemoryStream Decrypt(MemoryStream inStream)
        { 
            TripleDES tripleDes = new TripleDESCryptoServiceProvider();
            MemoryStream outStream = new MemoryStream();
            CryptoStream decStream = new CryptoStream(outStream, tripleDes.CreateDecryptor(encKey, IV), CryptoStreamMode.Write);
            decStream.Write(inStream.ToArray(), 0, inStream.ToArray().Length);
            // With a wrong key, a wrong IV or truncated input, the padding check here typically
            // throws CryptographicException.
            decStream.FlushFinalBlock();
            decStream.Close();
            return outStream;
        }
        public MemoryStream Decrypt(byte[] inData, int index, int count) {
            return  Decrypt(new MemoryStream(inData, index, count));
        }
        public MemoryStream Decrypt(byte[] inData) {
            return Decrypt(new MemoryStream(inData));
        }
        public void Decrypt(string inFilePath, string outFilePath)
        {
            using FileStream fin = new FileStream(inFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using FileStream fout = new FileStream(outFilePath, FileMode.Create, FileAccess.Write, FileShare.Read);
            byte[] buffer = new byte[100];
            long bytesRead = 0;
            long totalLength = fin.Length;
            int len;
            TripleDES tripleDes = new TripleDESCryptoServiceProvider();
            // Uses the same key and IV fields as Encrypt, so the file must have been encrypted by
            // an instance with matching values.
            CryptoStream decStream = new CryptoStream(fout, tripleDes.CreateDecryptor(encKey, IV), CryptoStreamMode.Write);
            while (bytesRead < totalLength)
            {
                len = fin.Read(buffer, 0, buffer.Length);
                decStream.Write(buffer, 0, len);
                bytesRead = bytesRead + len;
            }
            decStream.Close();
            fin.Close();
            fout.Close();
        }
        public string Decrypt(string inString)
        {
            // Expects Base64 as produced by Encrypt(string); other text makes FromBase64String
            // throw FormatException.
            MemoryStream dec = Decrypt(Convert.FromBase64String(inString));
            return System.Text.Encoding.UTF8.GetString(dec.ToArray());
        }
        public byte[] DecryptToByte(byte[] inData)
        {
            return Decrypt(new MemoryStream(inData)).ToArray();
        }

    }
}

/*
 * Round-trips data through TripleDesCrypto as byte arrays, streams, strings and files, using the
 * same key in both directions. The sample text is longer than one cipher block, so more than one
 * block is processed. The last test shows that only the first sixteen characters of the key take
 * effect.
 */
using System.IO;
using System.Text;
using EZCrypto;
using Xunit;

namespace Libraries.Tests
{
    public class TripleDesCryptoTests
    {
        private static readonly byte[] Data = Encoding.UTF8.GetBytes("relay data that spans more than one block");

        [Fact]
        public void BytesAndStreamsRoundTrip()
        {
            var crypto = new TripleDesCrypto("secret-key");
            var encrypted = crypto.EncryptToByte(Data);
            // The ciphertext must differ from the input, so a pass-through cannot satisfy the
            // round trip.
            Assert.NotEqual(Data, encrypted);
            Assert.Equal(Data, crypto.DecryptToByte(encrypted));
            Assert.Equal(Data, crypto.Decrypt(crypto.Encrypt(new MemoryStream(Data))).ToArray());
        }

        [Fact]
        public void StringsRoundTrip()
        {
            var crypto = new TripleDesCrypto("secret-key");
            const string text = "relay data that spans more than one block";
            Assert.Equal(text, crypto.Decrypt(crypto.Encrypt(text)));
        }

        [Fact]
        public void FilesRoundTrip()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            string plain = Path.Combine(dir, "plain"), sealedFile = Path.Combine(dir, "sealed"), opened = Path.Combine(dir, "opened");
            File.WriteAllBytes(plain, Data);
            var crypto = new TripleDesCrypto("file-key");
            crypto.Encrypt(plain, sealedFile);
            crypto.Decrypt(sealedFile, opened);
            Assert.Equal(Data, File.ReadAllBytes(opened));
            // The temporary directory is removed together with its three files.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void AKeyLongerThanSixteenCharactersIsCut()
        {
            // A nineteen-character key encrypts data that its first sixteen characters decrypt, so
            // the extra characters are ignored.
            var encrypted = new TripleDesCrypto("0123456789abcdefXYZ").EncryptToByte(Data);
            Assert.Equal(Data, new TripleDesCrypto("0123456789abcdef").DecryptToByte(encrypted));
        }
    }
}

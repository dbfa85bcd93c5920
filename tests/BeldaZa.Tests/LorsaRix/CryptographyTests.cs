/*
 * Tests Cryptography, which encrypts text to a base64 string and files in place, with a key built
 * from a password and a second string. The tests cover round trips through an instance and through
 * the static Decrypt, the option that trims trailing "=", a wrong password, the rules for empty
 * and missing input, and a file larger than one chunk.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using LorsaRix.MelveRio;
using Xunit;

namespace BeldaZa.Tests.LorsaRix
{
    public class CryptographyTests
    {
        [Theory]
        [InlineData("secret text", 1)] // one block
        [InlineData("Ünïcode line, 0123456789\n", 3999)] // 108 KB, the last block padded
        public void StringRoundTrip(string line, int times)
        {
            // The second row's line is 25 characters but 27 UTF-8 bytes, because Ü and ï take two
            // bytes each; 3999 copies make 107 973 bytes.
            var text = string.Concat(Enumerable.Repeat(line, times));
            var crt = new Cryptography("password", "app-guid");
            var enc = crt.Encrypt(text);

            Assert.NotEqual(text, enc);
            Assert.Equal(text, crt.Decrypt(enc));
            Assert.Equal(text, Cryptography.Decrypt(enc, "password", "app-guid")); // same key from the same strings
        }

        [Fact]
        public void TrimmedOutputStillDecrypts()
        {
            // TrimTrailingEq is static, so finally resets it and later tests keep the default.
            Cryptography.TrimTrailingEq = true;
            try
            {
                var crt = new Cryptography("password", "app-guid");
                var enc = crt.Encrypt("secret text"); // one block: base64 of 16 bytes ends in "=="
                Assert.DoesNotContain("=", enc);
                Assert.Equal("secret text", crt.Decrypt(enc));
            }
            finally { Cryptography.TrimTrailingEq = false; }
        }

        [Fact]
        public void AnotherPasswordDoesNotGiveTheTextBack()
        {
            var enc = new Cryptography("password", "app-guid").Encrypt("secret text");
            string got;
            // Decrypting with the wrong key either throws CryptographicException or returns other
            // text; the test passes both ways.
            try { got = new Cryptography("Password", "app-guid").Decrypt(enc); }
            catch (CryptographicException) { got = null; }
            Assert.NotEqual("secret text", got);
        }

        [Fact]
        public void EmptyTextAndMissingPasswordRules()
        {
            var crt = new Cryptography("p", "i");
            // Empty text encrypts to an empty string and null decrypts to an empty string, but an
            // empty password is refused.
            Assert.Equal("", crt.Encrypt(""));
            Assert.Equal("", crt.Decrypt(null));
            Assert.Throws<ArgumentException>(() => new Cryptography("", "i"));
            // Text that is not base64 throws FormatException.
            Assert.Throws<FormatException>(() => crt.Decrypt("not base64!"));
        }

        [Fact]
        public void FileRoundTripInPlace()
        {
            var dir = Directory.CreateTempSubdirectory("lrx").FullName;
            try
            {
                var file = Path.Combine(dir, "data.bin");
                var data = new byte[1_200_000]; // more than one 512 kB chunk
                new Random(1).NextBytes(data);
                File.WriteAllBytes(file, data);
                var crt = new Cryptography("password", "app-guid");

                // Both calls return 0 on success and replace the file. The encrypted file may be
                // longer, so only its first bytes are compared.
                Assert.Equal(0, crt.EncryptFile(file));
                Assert.NotEqual(data, File.ReadAllBytes(file).Take(data.Length));
                Assert.Equal(0, crt.DecryptFile(file));
                Assert.Equal(data, File.ReadAllBytes(file));
                Assert.Equal(new[] { file }, Directory.GetFiles(dir)); // temp copies removed
                // A missing file throws FileNotFoundException rather than returning a code.
                Assert.Throws<FileNotFoundException>(() => crt.EncryptFile(Path.Combine(dir, "missing")));
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}

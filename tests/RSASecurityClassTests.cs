/*
 * Exercises RSASecurityClass in-process: RSA keys saved to files and loaded back, text round
 * trips, Rijndael file encryption with a key file, RSA file decryption that shows message boxes,
 * the Hash output and key-size limits. Each test gets its own temporary folder, which Dispose
 * deletes with its files after the test.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Forms;
using Xunit;

namespace FileEncrypt.Tests
{
    public class RSASecurityClassTests : IDisposable
    {
        readonly string dir = Programs.NewFolder();

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SavedKeysLoadBack_PrivateDecryptsAndPublicCannot()
        {
            var owner = new RSASecurityClass();
            // A size of 16 gives the 512-bit key asserted below, which fits 384 + 8 × size.
            owner.SetKeySize(16);
            owner.GenerateKeys();
            Assert.Equal(512, owner.RSA.KeySize);
            owner.SaveKeyToFile(Path.Combine(dir, "private.xml"), true);
            owner.SaveKeyToFile(Path.Combine(dir, "public.xml"), false);
            string secret = owner.Encrypt("hola");

            var withPrivate = new RSASecurityClass();
            withPrivate.LoadKeyFromFile(Path.Combine(dir, "private.xml"));
            Assert.Equal("hola", withPrivate.Decrypt(secret));

            var withPublic = new RSASecurityClass();
            withPublic.LoadKeyFromFile(Path.Combine(dir, "public.xml"));
            // A key loaded from the public-only file cannot decrypt, so Decrypt must throw a
            // CryptographicException.
            Assert.ThrowsAny<CryptographicException>(() => withPublic.Decrypt(secret));
        }

        [Fact]
        public void TextEncryptsAndDecrypts()
        {
            var rsa = new RSASecurityClass();
            string secret = rsa.Encrypt("contraseña");
            Assert.NotEqual("contraseña", secret);
            Assert.Equal("contraseña", rsa.Decrypt(secret));
        }

        [Fact]
        public void RijndaelKeyFileEncryptsAndDecryptsAFile()
        {
            string plain = Path.Combine(dir, "plain.bin"), key = Path.Combine(dir, "key.bin");
            byte[] bytes = Enumerable.Range(0, 250).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(plain, bytes);
            new RSASecurityClass().SetKeysRJ(key, 256);

            new RSASecurityClass().EncryptRJFromFile(plain, Path.Combine(dir, "enc.bin"), key);
            // Only the first 250 bytes are compared, since padding can make the encrypted file
            // longer than the plaintext.
            Assert.NotEqual(bytes, File.ReadAllBytes(Path.Combine(dir, "enc.bin")).Take(250));
            new RSASecurityClass().DecryptRJFromFile(Path.Combine(dir, "enc.bin"), Path.Combine(dir, "dec.bin"), key);
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(dir, "dec.bin")));
        }

        [Fact]
        public void RsaFileOfSeveralBlocksDecryptsOverAnOldFileAfterTwoMessageBoxes()
        {
            var rsa = new RSASecurityClass();
            byte[] bytes = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(Path.Combine(dir, "plain.bin"), bytes);
            rsa.EncryptFile(Path.Combine(dir, "plain.bin"), Path.Combine(dir, "enc.bin"));

            int boxes = 0;
            // A WinForms Timer ticks only while a message loop runs, which each modal message box
            // provides; every tick closes whatever forms are open and counts them.
            var clicker = new Timer { Interval = 200 };
            clicker.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
                {
                    box.Close();
                    boxes++;
                }
            };
            clicker.Start();
            // The output file already holds other text; the exact byte comparison below shows that
            // it is replaced, not appended to.
            File.WriteAllText(Path.Combine(dir, "dec.bin"), "old content");
            rsa.DecryptFile(Path.Combine(dir, "enc.bin"), Path.Combine(dir, "dec.bin"));
            clicker.Stop();

            // Exactly two forms must have been closed while DecryptFile ran.
            Assert.Equal(2, boxes);
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(dir, "dec.bin")));
        }

        [Fact]
        public void HashIsBase64OfMd5()
        {
            // Compares against a fixed Base64 string, so any change to the text encoding or the
            // digest breaks this test.
            Assert.Equal("kAFQmDzST7DWlj99KOF/cg==", new RSASecurityClass().Hash("abc"));
        }

        /// <summary>
        /// The expected sizes fit 384 + 8 × size, with size first held between 0 and 2000: -1
        /// becomes 0 for 384, 10 gives 464, and 5000 becomes 2000 for 16384.
        /// </summary>
        [Theory]
        [InlineData(-1, 384)]
        [InlineData(10, 464)]
        [InlineData(5000, 16384)]
        public void KeySizeIsClampedThenScaled(int size, int keySize)
        {
            var rsa = new RSASecurityClass();
            rsa.SetKeySize(size);
            Assert.Equal(keySize, rsa.KeySize);
        }
    }
}

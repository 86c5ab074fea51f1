/*
 * Checks that Decrypt, run from an empty working folder, turns failure_pattern_encrypt.py beside
 * its exe into failure_pattern_decrypt.py holding the same text. The finally block removes both
 * files from the shared bin folder even when the assertion fails.
 */
using System.IO;
using Xunit;

namespace FileEncrypt.Tests
{
    public class DecryptTests
    {
        [Fact]
        public void DecryptsTheScriptBesideTheExe()
        {
            string encrypted = Path.Combine(Programs.Bin, "failure_pattern_encrypt.py");
            string decrypted = Path.Combine(Programs.Bin, "failure_pattern_decrypt.py");
            Programs.EncryptScript(encrypted, "print('failure pattern')\n");
            try
            {
                Programs.Run("Decrypt", Programs.NewFolder(), new string[0]);
                Assert.Equal("print('failure pattern')\n", File.ReadAllText(decrypted));
            }
            finally
            {
                File.Delete(encrypted);
                File.Delete(decrypted);
            }
        }
    }
}

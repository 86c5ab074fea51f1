/*
 * Runs Encrypt.exe in a fresh folder for each test and checks what it writes: the ciphertext under
 * Encriptados/<year>/enc_<name>, read back with the same key derivation, and the Spanish lines of
 * the Registro_log_ file in Logs. The cases cover accent stripping, Latin-1 input, a skipped
 * extension, a missing Entrada folder and a repeated run.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace FileEncrypt.Tests
{
    // Encrypt.exe run with the config it ships: Entrada -> Encriptados/<year>/enc_<name>, logs in Logs.
    public class EncryptTests
    {
        readonly string work = Programs.NewFolder();
        readonly string year = DateTime.Now.Year.ToString();

        /// <summary>
        /// Returns the text of the first log file GetFiles finds, so the program must have created
        /// Logs inside the working folder.
        /// </summary>
        string RunEncrypt(string name, byte[] content)
        {
            Directory.CreateDirectory(Path.Combine(work, "Entrada"));
            File.WriteAllBytes(Path.Combine(work, "Entrada", name), content);
            Programs.Run("Encrypt", work, new string[0]);
            return File.ReadAllText(Directory.GetFiles(Path.Combine(work, "Logs"), "Registro_log_*.txt")[0]);
        }

        string Decrypted(string name)
        {
            // Mirrors the program's cipher: the key is the 16-byte MD5 of the UTF-8 key text, ECB
            // uses no IV, and the output file holds Base64 text rather than raw bytes.
            var triple = TripleDES.Create();
            triple.Key = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("KEY_HERE"));
            triple.Mode = CipherMode.ECB;
            byte[] data = Convert.FromBase64String(File.ReadAllText(Path.Combine(work, "Encriptados", year, "enc_" + name)));
            return Encoding.UTF8.GetString(triple.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
        }

        [Fact]
        public void EncryptsTextWithoutItsAccents()
        {
            string log = RunEncrypt("a.txt", Encoding.UTF8.GetBytes("Canción del año: ñandú"));
            Assert.Equal("Cancion del ano: nandu", Decrypted("a.txt"));
            Assert.Contains("El archivo: a.txt se encriptó con éxito.", log);
        }

        [Fact]
        public void ReadsLatin1AndSkipsOtherExtensions()
        {
            Directory.CreateDirectory(Path.Combine(work, "Entrada"));
            File.WriteAllText(Path.Combine(work, "Entrada", "b.csv"), "x;y");
            // The bytes are ISO-8859-1, so ñ and ó are single bytes that are not valid UTF-8; the
            // expected plaintext shows the program still reads them and strips the accents.
            string log = RunEncrypt("latin.txt", Encoding.GetEncoding("iso-8859-1").GetBytes("Pequeño camión"));
            Assert.Equal("Pequeno camion", Decrypted("latin.txt"));
            Assert.Contains("El archivo: b.csv no tiene la extensión correcta.", log);
            Assert.False(File.Exists(Path.Combine(work, "Encriptados", year, "enc_b.csv")));
        }

        [Fact]
        public void LogsTheErrorOfAMissingInputFolder()
        {
            // No Entrada folder is created, so the log must still be written and must name the
            // missing path.
            Programs.Run("Encrypt", work, new string[0]);
            string log = File.ReadAllText(Directory.GetFiles(Path.Combine(work, "Logs"), "Registro_log_*.txt")[0]);
            Assert.Contains(Path.Combine(work, "Entrada"), log);
        }

        [Fact]
        public void SecondRunLogsAlreadyEncryptedAndKeepsTheFile()
        {
            RunEncrypt("a.txt", Encoding.UTF8.GetBytes("uno"));
            string first = File.ReadAllText(Path.Combine(work, "Encriptados", year, "enc_a.txt"));
            // The log read after this second run also holds the first run's success line, so both
            // runs write to one log, and the first run's ciphertext of uno stays unchanged.
            string log = RunEncrypt("a.txt", Encoding.UTF8.GetBytes("dos"));
            Assert.Equal(first, File.ReadAllText(Path.Combine(work, "Encriptados", year, "enc_a.txt")));
            Assert.Contains("El archivo: a.txt se encriptó con éxito.", log);
            Assert.Contains("El archivo: a.txt ya se encuentra encriptado.", log);
        }
    }
}

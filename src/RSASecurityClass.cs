/*
 * RSA-encrypts and decrypts strings and files, computes MD5 digests, and writes and uses Rijndael
 * key files. The shared RSA instance carries the active key: it is replaced by GenerateKeys,
 * filled from XML by LoadKeyFromFile, and exported by SaveKeyToFile. File RSA encryption splits
 * input into chunks that fit one RSA block and writes each ciphertext with a length prefix, which
 * DecryptFile reads back. For the symmetric path, SetKeysRJ writes a key file first, and
 * EncryptRJFromFile and DecryptRJFromFile read it before streaming the data file through a
 * CryptoStream.
 */
using Microsoft.Win32;
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Resources;
using System.Text;
using System.Security.Cryptography;

namespace FileEncrypt
{
    public class RSASecurityClass
    {
        //original members
        private RijndaelManaged myRijndael; //for manual Rijndael hybrid
        /// <summary>
        /// Size in bits for the next GenerateKeys call; it does not change the current RSA key or
        /// follow a loaded one.
        /// </summary>
        public int KeySize;
        public RSACryptoServiceProvider RSA;
        public MD5CryptoServiceProvider MD5;

        /// <summary>
        /// Returns Base64 of the 16-byte MD5 digest of the UTF-8 text, which is always 24
        /// characters. The local MD5 hides the field.
        /// </summary>
        public string Hash(string PlainText)
        {
            UTF8Encoding encode = new UTF8Encoding();
            byte[] plainbytes = encode.GetBytes(PlainText);
            MD5CryptoServiceProvider MD5 = new MD5CryptoServiceProvider();
            byte[] hashbytes = MD5.ComputeHash(plainbytes);
            return Convert.ToBase64String(hashbytes);
        }

        public RSASecurityClass() { Initialize(); }
        public void Initialize()
        {
            // Built with the default constructor, so the KeySize set just below only applies after
            // GenerateKeys.
            RSA = new RSACryptoServiceProvider();
            // 208 maps to 208*8+384 = 2048 bits.
            SetKeySize(208);
            MD5 = new MD5CryptoServiceProvider();
            myRijndael = new RijndaelManaged();
        }

        public void GenerateKeys() //for RSA; new keys using new KeySize
        {
            // Replaces the whole key pair, so anything encrypted under the previous key needs that
            // key saved first.
            RSA = new RSACryptoServiceProvider(KeySize);
            MD5 = new MD5CryptoServiceProvider();
        }
        //RSA:public or public&private?
        public void SaveKeyToFile(string FileToSaveKeysTo, Boolean IncludePrivateParameters)
        {
            StreamWriter sw = new StreamWriter(FileToSaveKeysTo, false);
            sw.AutoFlush = true;
            // With IncludePrivateParameters false only the public values are written, which is
            // enough for Encrypt but not Decrypt.
            sw.Write(RSA.ToXmlString(IncludePrivateParameters));
            sw.Close();
        }
        public void SetKeySize(int NewSize)
        {
            if (NewSize < 0)
                NewSize = 0;
            if (NewSize > 2000)
                NewSize = 2000;
            // The input is clamped to 0..2000, so KeySize ranges from 384 to 16384 bits in steps
            // of 8. For example, 0 gives 384.
            KeySize = (NewSize * 8) + 384;
        }
        public void LoadKeyFromFile(string KeyFile)
        {
            StreamReader sr = new StreamReader(KeyFile);
            String keys = sr.ReadToEnd();
            sr.Close();
            // Overwrites the key of the current RSA instance; an XML holding only public values
            // leaves Decrypt unusable.
            RSA.FromXmlString(keys);
        }
        public string Encrypt(string PlainText)
        {
            // convert to bytes and encrypt
            UTF8Encoding encode = new UTF8Encoding();
            // With PKCS#1 v1.5 padding, the UTF-8 bytes must fit in the modulus length minus 11,
            // for example 245 bytes with a 2048-bit key. Longer text throws.
            byte[] encryptedbytes = RSA.Encrypt(encode.GetBytes(PlainText), false);
            return Convert.ToBase64String(encryptedbytes);
        }
        public string Decrypt(string EncryptedText)
        {
            UTF8Encoding encode = new UTF8Encoding();
            // convert from string to byte array encrypt and convert back to string
            byte[] decryptedbytes = RSA.Decrypt(Convert.FromBase64String(EncryptedText), false);
            // Needs the private key loaded, and the input must be Base64 produced by Encrypt under
            // the matching public key.
            return encode.GetString(decryptedbytes);
        }
        //Manual Rijndael(Hybrid)
        public void SetKeysRJ(string KeyFile, int Keysize)
        {
            // KeySize is in bits; a size Rijndael does not support throws before anything is
            // written.
            myRijndael.KeySize = Keysize;
            myRijndael.GenerateKey();
            myRijndael.GenerateIV();
            byte[] Key = myRijndael.Key;
            byte[] IV = myRijndael.IV;

            //writing to the file in forward order
            FileStream fsOut = new FileStream(KeyFile,FileMode.Create,FileAccess.Write);
            BinaryWriter writer = new BinaryWriter(fsOut);

            // File layout is an Int32 key length, the key bytes, an Int32 IV length, then the IV
            // bytes. Both readers depend on this order.
            writer.Write(Key.Length);
            writer.Write(Key);
            writer.Write(IV.Length);
            writer.Write(IV);
            writer.Close();
            fsOut.Close();
        }
        public void DecryptRJFromFile(string inFileName,string outFileName,string KeyfileName)
        {
            FileStream fsIn = new FileStream(KeyfileName,FileMode.Open,FileAccess.Read);
            BinaryReader reader = new BinaryReader(fsIn);

            //reading in same order the keys were written to file
            int length = reader.ReadInt32();
            byte[] Key = reader.ReadBytes(length);
            length = reader.ReadInt32();
            byte[] IV = reader.ReadBytes(length);
            reader.Close();
            fsIn.Close();
            // Key and IV come from the file, not from myRijndael, so the same key file must be
            // used for encryption and decryption.
            DecryptData(inFileName,outFileName,Key,IV);
        }
        public void EncryptRJFromFile(string inFileName,string outFileName,string KeyfileName)
        {
            FileStream fsIn = new FileStream(KeyfileName, FileMode.Open, FileAccess.Read);
            BinaryReader reader = new BinaryReader(fsIn);
            int length = reader.ReadInt32();
            byte[] Key = reader.ReadBytes(length);
            length = reader.ReadInt32();
            byte[] IV = reader.ReadBytes(length);
            reader.Close();
            fsIn.Close();
            EncryptData(inFileName,outFileName,Key, IV);
        }
        private void EncryptData(string inName,string outName,byte[] rijnKey, byte[] rijnIV)
        {
            FileStream fin = new FileStream(inName,FileMode.Open, FileAccess.Read);
            FileStream fout = new FileStream(outName,FileMode.OpenOrCreate, FileAccess.Write);
            // OpenOrCreate does not truncate, so this clears an existing file that could otherwise
            // keep stale trailing bytes.
            fout.SetLength(0);

            //write in block size of 100 bytes
            byte[] buffer = new byte[100];
            long bytesWritten = 0;
            long bytesTotal = fin.Length;
            int bytesRead = 0;

            //create CryptoStream
            SymmetricAlgorithm sm = SymmetricAlgorithm.Create();
            // SymmetricAlgorithm.Create returns the platform default algorithm. Its key and IV
            // sizes must match those stored in the key file.
            CryptoStream encStream = new CryptoStream(fout, sm.CreateEncryptor(rijnKey, rijnIV),CryptoStreamMode.Write);
            // The loop copies the input in 100-byte reads until the byte count reaches the
            // original file length.
            while (bytesWritten < bytesTotal)
            {
                bytesRead = fin.Read(buffer, 0, buffer.Length); //read our block size
                encStream.Write(buffer, 0, bytesRead); //write it to the crypto stream
                bytesWritten += bytesRead;
            }
            // Closing the crypto stream flushes the final padded block; closing fout first would
            // lose the tail.
            encStream.Close();fout.Close();fin.Close();
        }
        private void DecryptData(string inName,string outName,byte[] rijnKey,byte[] rijnIV)
        {
            //decrypt the file specified and save as outName
            FileStream fin = new FileStream(inName, FileMode.Open, FileAccess.Read);
            FileStream fout = new FileStream(outName, FileMode.OpenOrCreate, FileAccess.Write);
            fout.SetLength(0); //overwriting if it exists

            //create buffer of 100 bytes
            byte[] buffer = new byte[100];
            long bytesWritten = 0;
            long bytesTotal = fin.Length;
            int bytesRead = 0;

            //create crypto stream
            SymmetricAlgorithm sm = SymmetricAlgorithm.Create();
            // Must use the same algorithm and mode as EncryptData so that the ciphertext and
            // padding are accepted.
            CryptoStream decStream = new CryptoStream(fout,sm.CreateDecryptor(rijnKey,rijnIV),CryptoStreamMode.Write);
            while (bytesWritten < bytesTotal)
            {
                bytesRead = fin.Read(buffer, 0, buffer.Length); //read block size
                decStream.Write(buffer, 0, bytesRead); //write it to the crypto stream
                bytesWritten += bytesRead;
            }
            // Close can throw on bad padding, for example from a wrong key; the finally still
            // releases both files.
            try { decStream.Close(); } finally { fout.Close(); fin.Close(); }
        }
        public void EncryptFile(string FileToEncrypt, string FileToSaveEncryptionTo)
        {
            try
            {
                //try to open file
                FileStream fsIn = new FileStream(FileToEncrypt, FileMode.Open, FileAccess.Read);
                BinaryReader reader = new BinaryReader(fsIn);
                // A chunk holds 11 bytes less than the modulus, to leave room for the padding. For
                // example, a 256-byte modulus gives 245-byte chunks, so a 500-byte file becomes
                // three blocks.
                int bytesToRead = RSA.ExportParameters(false).Modulus.Length - 11;

                //create the buffer
                byte[] buffer = reader.ReadBytes(bytesToRead);

                // Created only after the first read. An empty input still yields an empty output
                // file, because the loop never runs.
                FileStream fsOut = new FileStream(FileToSaveEncryptionTo, FileMode.Create, FileAccess.Write);
                BinaryWriter writer = new BinaryWriter(fsOut);

                while (buffer.Length > 0)
                {
                    //encryption section
                    buffer = RSA.Encrypt(buffer, false);
                    // Each record is an Int32 ciphertext length followed by the ciphertext, and
                    // DecryptFile parses records in that form.
                    writer.Write(buffer.Length);
                    writer.Write(buffer);
                    buffer = reader.ReadBytes(bytesToRead);
                }
                writer.Close();
                fsOut.Close();
                reader.Close();
                fsIn.Close();
            }
            catch (Exception ex)
            {
                // Failures are only reported in a message box; callers get no exception.
                MessageBox.Show(ex.ToString());
            }
        }
        public void DecryptFile(string FileToDecrypt, string FileToSaveDecryptionTo)
        {
            try
            {
                FileStream fsIn = new FileStream(FileToDecrypt, FileMode.Open, FileAccess.Read);
                BinaryReader reader = new BinaryReader(fsIn);
                MessageBox.Show("ok");
                int bytesToRead = reader.ReadInt32();
                MessageBox.Show(bytesToRead.ToString());

                byte[] buffer = reader.ReadBytes(bytesToRead);
                // The output is deleted up front because each block below is appended to it.
                File.Delete(FileToSaveDecryptionTo); //overwriting if it exists
                while (buffer.Length > 0)
                {
                    // The file is reopened in Append mode for each block, so plaintext accumulates
                    // in block order.
                    FileStream fsOut = new FileStream(FileToSaveDecryptionTo, FileMode.Append, FileAccess.Write);
                    BinaryWriter writer = new BinaryWriter(fsOut);
                    //decryption section
                    buffer = RSA.Decrypt(buffer, false);
                    writer.Write(buffer);
                    writer.Close();
                    fsOut.Close();
                    try
                    {
                        // At end of input ReadInt32 throws and is ignored. The stale length then
                        // makes ReadBytes return an empty array, which ends the loop.
                        bytesToRead = reader.ReadInt32();
                    }
                    catch (Exception) { }
                    buffer = reader.ReadBytes(bytesToRead);
                }
                reader.Close();
                fsIn.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

    }

}

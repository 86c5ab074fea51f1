/*
 * Decrypts an encrypted Python script named on the command line into the current directory and
 * adds one companion script for three known script names. It runs the result with the remaining
 * arguments, then removes the decrypted files. Control flows from the Load event to decrypt, which
 * calls Compare_single_enc for the companion before starting the interpreter. Every decryptor
 * comes from the shared RMCrypto instance, with the same bytes as key and IV.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;

namespace FileEncrypt
{
    public class Decrypt_RunPy : System.Windows.Forms.Form
    {
        RijndaelManaged RMCrypto = new RijndaelManaged();
        System.ComponentModel.IContainer components = null;

        [STAThread]
        static void Main()
        {
            Application.Run(new Decrypt_RunPy());
        }

        public Decrypt_RunPy()
        {
            this.InitializeComponent();
        }

        private void Decrypt_RunPy_Load(object sender, EventArgs e)
        {
            // Needs four values after the executable path in args[0]: test name, script name,
            // drilldown and key value.
            string[] args = Environment.GetCommandLineArgs();

            decrypt(args[1], args[2], args[3], args[4]);
        }



        private void decrypt(string testname, string filename, string drilldown,string Keyvalue)
        {
            string password = @"KEY_HERE"; // Your Key Here

            UnicodeEncoding UE = new UnicodeEncoding();
            byte[] key = UE.GetBytes(password);

            FileStream fsCrypt = new FileStream(filename + "_encrypt.py", FileMode.Open);

            CryptoStream cs = new CryptoStream(fsCrypt, RMCrypto.CreateDecryptor(key, key), CryptoStreamMode.Read);

            // Unlike the companion, the main script goes into the current directory, not the test
            // folder, so it is deleted separately below.
            string outFile = filename + "_decrypt.py";
            FileStream fsOut = new FileStream(outFile, FileMode.Create);

            int data;
            while ((data = cs.ReadByte()) != -1)
                fsOut.WriteByte((byte)data);

            fsOut.Close();
            cs.Close();
            fsCrypt.Close();


            // compare_view pairs with single_view2, Calranex with C_lisRe, and compare-calranex
            // with Calranex_single; any other name runs without a companion and without creating
            // the test folder.
            if ((filename == "compare_view") || (filename=="Calranex") || (filename== "compare-calranex"))
            {
                if (filename == "compare_view")
                {
                    Compare_single_enc(fsCrypt, "single_view2", testname, key, fsOut, cs);
                }
                else if(filename=="Calranex")
                {
                    Compare_single_enc(fsCrypt, "C_lisRe", testname, key, fsOut, cs);
                }
                else if (filename == "compare-calranex")
                {
                    Compare_single_enc(fsCrypt, "Calranex_single", testname, key, fsOut, cs);
                }                
                else
                {
                    Compare_single_enc(fsCrypt, "SBP_Single2", testname, key, fsOut, cs);
                }
            }
            try
            {
                // If the "python" variable is unset, null concatenates as empty, giving
                // "\python.exe" at the current drive root.
                string PythonLocation = Environment.GetEnvironmentVariable("python") + "\\python.exe";
                ProcessStartInfo psi = new ProcessStartInfo(PythonLocation);
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                // The script receives its own path first, then testname, drilldown and Keyvalue in
                // command-line order.
                psi.Arguments = CommandLine.Quote(outFile, testname,drilldown,Keyvalue);

                using (Process process = Process.Start(psi))
                {
                    using (StreamReader reader = process.StandardOutput)
                    {
                        string result = reader.ReadToEnd();
                        Console.Write(result);
                    }
                }
                // Cleanup removes the decrypted main script first, then empties the test folder of
                // files and subfolders.
                File.Delete(outFile);
                if (Directory.Exists(testname))
                {
                    DirectoryInfo DI = new DirectoryInfo(testname);

                    foreach (FileInfo file in DI.GetFiles())
                        file.Delete();
                    foreach (DirectoryInfo subDirectory in DI.GetDirectories())
                        subDirectory.Delete(true);
                    // For the three companion names the emptied folder is kept. For any other name
                    // the folder is deleted; a non-recursive Directory.Delete needs an empty
                    // folder, which the loops above ensure.
                    if (filename != "compare_view" && filename != "compare-calranex" && filename!="Calranex")
                        Directory.Delete(testname);
                }
                
                this.Close();
            }
            catch (Exception h)
            {
                MessageBox.Show(h.Message);
                File.Delete(outFile);
                // Only top-level files in the test folder are removed here; subfolders and the
                // folder itself stay.
                if (Directory.Exists(testname))
                    foreach (FileInfo file in new DirectoryInfo(testname).GetFiles())
                        file.Delete();
                this.Close();
            }
        }
        /// <summary>
        /// Decrypts name_encrypt.py into testname as name.py and overwrites any existing copy. It
        /// first creates the hidden folder if needed, since FileMode.Create does not create
        /// folders.
        /// </summary>
        void Compare_single_enc(FileStream fsCrypt, string filename, string testname, byte[] key, FileStream fsOut, CryptoStream cs)
        {
            fsCrypt = new FileStream(filename + "_encrypt.py", FileMode.Open);
            cs = new CryptoStream(fsCrypt, RMCrypto.CreateDecryptor(key, key), CryptoStreamMode.Read);

            if (!Directory.Exists(testname))
            {
                DirectoryInfo dir = Directory.CreateDirectory(testname);
                dir.Attributes = FileAttributes.Hidden | FileAttributes.Directory;

            }
            string outFile = Path.Combine(testname, filename + ".py");
            fsOut = new FileStream(outFile, FileMode.Create);
            int data;
            while ((data = cs.ReadByte()) != -1)
                fsOut.WriteByte((byte)data);

            fsOut.Close();
            cs.Close();
            fsCrypt.Close();

        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Decrypt_RunPy
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(278, 244);
            this.Name = "Decrypt_RunPy";
            this.Text = "Decrypt_RunPy";
            this.Load += new System.EventHandler(this.Decrypt_RunPy_Load);
            this.ResumeLayout(false);

        }
    }
}

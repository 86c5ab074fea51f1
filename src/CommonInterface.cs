/*
 * Decrypts an encrypted Python script named on the command line into a hidden working folder for
 * one project, user and test. It then decrypts the helper scripts that script needs beside it,
 * runs it with the other command-line values, and empties the folder. Control runs from the Load
 * event through decrypt, which calls file_enc once per helper before it starts the interpreter.
 * The shared RMCrypto instance builds every decryptor, and every step uses the same bytes as key
 * and IV.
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
    public class CommonInterface : System.Windows.Forms.Form
    {
        /// <summary>
        /// Shared by decrypt and file_enc; each CreateDecryptor call returns a fresh transform, so
        /// one instance serves every file.
        /// </summary>
        RijndaelManaged RMCrypto = new RijndaelManaged();
        System.ComponentModel.IContainer components = null;

        [STAThread]
        static void Main()
        {
            Application.Run(new CommonInterface());
        }

        public CommonInterface()
        {
            this.InitializeComponent();
        }
        private void CommonInterface_Load(object sender, EventArgs e)
        {
            // args[0] is the executable path, so the values start at index 1. At least 16 values
            // are needed, or indexing throws inside the Load handler.
            string[] args = Environment.GetCommandLineArgs();

            // The script name comes from args[13], not args[4]. The values at 4 to 12 and 14 to 16
            // only pass through to the Python script.
            decrypt(args[1], args[2], args[3], args[13],args[4], args[5], args[6], args[7], args[8], args[9], args[10], args[11], args[12],args[14],args[15],args[16]);
        }
        private void decrypt(string prj_id, string user_id, string test_name, string filename, string uploaded_filename, string qualified_path, string additional_logpath, string field_val, string start_date, string end_date, string search_key, string search_value,string service_call,string log_type,string daterange,string log_userid)
        {
            // Example: prj_id "P1", user_id "u2" and test_name "t3" give the relative folder
            // "P1_u2_t3" under the current directory.
            string foldername = prj_id + "_" + user_id + "_" + test_name;

            string password = @"KEY_HERE"; // Your Key Here

            UnicodeEncoding UE = new UnicodeEncoding();
            // These UTF-16 bytes are both key and IV below, so their count must suit Rijndael for
            // both; with the default 16-byte block, an 8-character password gives the 16 bytes
            // needed.
            byte[] key = UE.GetBytes(password);
            FileStream fsCrypt = new FileStream(filename + "_encrypt.py", FileMode.Open);
            CryptoStream cs = new CryptoStream(fsCrypt, RMCrypto.CreateDecryptor(key, key), CryptoStreamMode.Read);
            string outFile = Path.Combine(foldername, filename + "_decrypt.py");
            // The folder must exist before fsOut opens outFile, since FileMode.Create does not
            // create missing directories.
            if (!Directory.Exists(foldername))
            {
                
                DirectoryInfo dir = Directory.CreateDirectory(foldername);
                dir.Attributes = FileAttributes.Hidden | FileAttributes.Directory;

            }
            FileStream fsOut = new FileStream(outFile, FileMode.Create);
            int data;
            // Copies one byte at a time until ReadByte returns -1; the CryptoStream strips the
            // padding at the end, so the output is the plain script.
            while ((data = cs.ReadByte()) != -1)
                fsOut.WriteByte((byte)data);

            fsOut.Close();
            cs.Close();
            fsCrypt.Close();
            
            // qualify and trend both need gcCollector and jvmParse, generatePPT needs keyPair and
            // trendServicecall, and getUsageDetails needs gaUsageData. Any other script gets no
            // helpers. All steps up to here run before the try, so their failures get no message
            // box and leave the folder in place.
            if ((filename == "qualify") || (filename == "generatePPT") || (filename=="trend") || (filename=="getUsageDetails"))
            {
                
                if (filename == "qualify")
                {
                    file_enc(fsCrypt, "gcCollector", foldername, key, fsOut, cs);
                    file_enc(fsCrypt, "jvmParse", foldername, key, fsOut, cs);
                }
                else if(filename=="trend")
                {
                    file_enc(fsCrypt, "gcCollector", foldername, key, fsOut, cs);
                    file_enc(fsCrypt, "jvmParse", foldername, key, fsOut, cs);
                }
                else if (filename == "generatePPT")
                {
                    file_enc(fsCrypt, "keyPair", foldername, key, fsOut, cs);
                    file_enc(fsCrypt, "trendServicecall", foldername, key, fsOut, cs);
                }
                else if (filename=="getUsageDetails")
                {
                    file_enc(fsCrypt, "gaUsageData", foldername, key, fsOut, cs);
                }
            }
            try
            {
                // An unset "python" variable yields null, which concatenates as empty and leaves
                // "\python.exe" at the root of the current drive.
                string PythonLocation = Environment.GetEnvironmentVariable("python") + "\\python.exe";

                ProcessStartInfo psi = new ProcessStartInfo(PythonLocation);
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                // The decrypted script path comes first, and user_id is passed ahead of prj_id,
                // the reverse of their command-line order.
                psi.Arguments = CommandLine.Quote(outFile, user_id, prj_id, test_name, uploaded_filename, qualified_path, additional_logpath, field_val, start_date, end_date, search_key, search_value,service_call,log_type,daterange,log_userid);

                using (Process process = Process.Start(psi))
                {
                    using (StreamReader reader = process.StandardOutput)
                    {
                        // ReadToEnd returns once the script closes its output, so the cleanup
                        // below runs after the script has finished writing.
                        string result = reader.ReadToEnd();
                        Console.Write(result);
                    }
                }
                // Files and subfolders are removed, but the hidden folder itself is kept.
                if (Directory.Exists(foldername))
                {
                    DirectoryInfo DI = new DirectoryInfo(foldername);

                    foreach (FileInfo file in DI.GetFiles())
                        file.Delete();
                    foreach (DirectoryInfo subDirectory in DI.GetDirectories())
                        subDirectory.Delete(true);

                }
                this.Close();
            }
            catch (Exception h)
            {
                MessageBox.Show(h.Message);
                // On failure the whole folder is removed recursively, not just emptied.
                Directory.Delete(foldername, true);
                this.Close();
            }
        }

        /// <summary>
        /// Decrypts name_encrypt.py from the current directory into foldername as name.py, without
        /// the _decrypt suffix, and creates the hidden folder if it is missing.
        /// </summary>
        void file_enc(FileStream fsCrypt, string filename, string foldername, byte[] key, FileStream fsOut, CryptoStream cs)
        {
            fsCrypt = new FileStream(filename + "_encrypt.py", FileMode.Open);
            cs = new CryptoStream(fsCrypt, RMCrypto.CreateDecryptor(key, key), CryptoStreamMode.Read);

            if (!Directory.Exists(foldername))
            {
                DirectoryInfo dir = Directory.CreateDirectory(foldername);
                dir.Attributes = FileAttributes.Hidden | FileAttributes.Directory; 

            }
            string outFile = Path.Combine(foldername, filename + ".py");
            // An existing helper is kept as it is. The encrypted source is opened first, so it
            // must exist even when nothing is written.
            if (!File.Exists(outFile))
            {
                fsOut = new FileStream(outFile, FileMode.Create);
                int data;
                while ((data = cs.ReadByte()) != -1)
                    fsOut.WriteByte((byte)data);

                fsOut.Close();
                cs.Close();
            }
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
            // CommonInterface
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(278, 244);
            this.Name = "CommonInterface";
            this.Text = "CommonInterface";
            this.Load += new System.EventHandler(this.CommonInterface_Load);
            this.ResumeLayout(false);

        }
    }
}

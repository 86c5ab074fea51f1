/*
 * Decrypts an encrypted Python script, named by the last command-line value, into a hidden folder
 * for the user. It decrypts the helper scripts that script needs into the same folder, runs it
 * under the windowless interpreter with the other twelve values, and then empties the folder.
 * Control runs from the Load event through decrypt, which calls file_enc once per helper. Every
 * decryptor comes from the shared RMCrypto instance, with the same bytes as key and IV. The whole
 * sequence sits inside one try, so any failure from decryption to cleanup shows a message and
 * removes the folder.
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
    public class Form3 : System.Windows.Forms.Form
    {

        RijndaelManaged RMCrypto = new RijndaelManaged();
        System.ComponentModel.IContainer components = null;

        [STAThread]
        static void Main()
        {
            Application.Run(new Form3());
        }

        public Form3()
        {
            this.InitializeComponent();
        }
        private void Form3_Load(object sender, EventArgs e)
        {

            // Needs 13 values after the executable path in args[0]; the script name is the last of
            // them, args[13].
            string[] args = Environment.GetCommandLineArgs();
            decrypt(args[1], args[2],args[3],args[4],args[5],args[6],args[7],args[8],args[9],args[10],args[11],args[12],args[13]);
        }

        private void decrypt(string user_id,string rep_id,string report_name,string app_name, string uploaded_filename,string mode,string Imp_id,string observation,string imp_name,string start_date,string end_date,string search_key,string filename)
        {
            // Starts empty so the catch can test it even if it was never set; Directory.Exists
            // returns false for an empty path.
            string foldername = "";
            try
            {
                // Example: user_id "u7" with mode "ONL" gives "u7_ONL" whatever the report. Any
                // other mode with report_name "R1" gives "u7_R1".
                if (mode == "ONL")
                {
                    foldername = user_id + "_" + mode;
                }
                else
                {
                    foldername = user_id + "_" + report_name;
                }

                string password = @"KEY_HERE"; // Your Key Here

                UnicodeEncoding UE = new UnicodeEncoding();
                // As the key and the IV, these UTF-16 bytes must suit Rijndael for both; with the
                // default 16-byte block, an 8-character password gives the 16 bytes needed.
                byte[] key = UE.GetBytes(password);
                FileStream fsCrypt = new FileStream(filename + "_encrypt.py", FileMode.Open);
                CryptoStream cs = new CryptoStream(fsCrypt, RMCrypto.CreateDecryptor(key, key), CryptoStreamMode.Read);
                string outFile = Path.Combine(foldername, filename + "_decrypt.py");
                // Created before fsOut opens outFile, since FileMode.Create needs the folder to
                // exist.
                if (!Directory.Exists(foldername))
                {
                    DirectoryInfo dir = Directory.CreateDirectory(foldername);
                    dir.Attributes = FileAttributes.Hidden | FileAttributes.Directory;

                }




                FileStream fsOut = new FileStream(outFile, FileMode.Create);
                int data;
                while ((data = cs.ReadByte()) != -1)
                    fsOut.WriteByte((byte)data);

                fsOut.Close();
                cs.Close();
                fsCrypt.Close();
                // mapping needs twelve helpers, pullDataFromES needs two, and every other script
                // name gets the five SAP helpers.
                if ((filename == "mapping"))
                {
                    if (filename == "mapping")
                    {
                        file_enc(fsCrypt, "IMP001", foldername, key, fsOut, cs);
                        file_enc(fsCrypt, "IMP002", foldername, key, fsOut, cs);
                        file_enc(fsCrypt, "IMP003", foldername, key, fsOut, cs);
                        file_enc(fsCrypt, "IMP004", foldername, key, fsOut, cs);
                        file_enc(fsCrypt, "IMP005", foldername, key, fsOut, cs);
                        file_enc(fsCrypt, "IMP006", foldername, key, fsOut, cs);
                        file_enc(fsCrypt, "IMP008", foldername, key, fsOut, cs);
                        file_enc(fsCrypt, "saveRecommendations", foldername, key, fsOut, cs);
                        file_enc(fsCrypt, "IMP008Drilldown", foldername, key, fsOut, cs);
                        file_enc(fsCrypt, "getLogType", foldername, key, fsOut, cs);
                        file_enc(fsCrypt, "generateData", foldername, key, fsOut, cs);
                        file_enc(fsCrypt, "getImperatives", foldername, key, fsOut, cs);
                    }
                }
                else if(filename == "pullDataFromES")
                {
                    file_enc(fsCrypt, "IMP002", foldername, key, fsOut, cs);
                    file_enc(fsCrypt, "saveRecommendations", foldername, key, fsOut, cs);
                }
                else
                {
                    file_enc(fsCrypt, "SAPCompareFiles", foldername, key, fsOut, cs);
                    file_enc(fsCrypt, "SAPRCA", foldername, key, fsOut, cs);                    
                    file_enc(fsCrypt, "SAPUsageAnalysis", foldername, key, fsOut, cs);
                    file_enc(fsCrypt, "SAP_reportView", foldername, key, fsOut, cs);
                    file_enc(fsCrypt, "SAPTcodeUsageAnalysis", foldername, key, fsOut, cs);
                }
                // pythonw.exe runs without a console window, but its standard output is still
                // redirected and read below. If "python" is unset, the path becomes "\pythonw.exe"
                // at the current drive root.
                string PythonLocation = Environment.GetEnvironmentVariable("python") + "\\pythonw.exe";

                ProcessStartInfo psi = new ProcessStartInfo(PythonLocation);
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                // Passes the decrypted script path first, followed by the twelve values in
                // command-line order.
                psi.Arguments = CommandLine.Quote(outFile, user_id, rep_id, report_name, app_name, uploaded_filename, mode, Imp_id, observation, imp_name, start_date, end_date, search_key);
                using (Process process = Process.Start(psi))
                {

                    using (StreamReader reader = process.StandardOutput)
                    {
                        // ReadToEnd returns once the script closes its output, so the cleanup that
                        // follows runs after it has finished writing.
                        string result = reader.ReadToEnd();
                        Console.Write(result);
                    }
                }


                // Files and subfolders are removed, but the hidden folder is kept.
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
                // The folder is removed recursively, including any helpers already decrypted.
                if (Directory.Exists(foldername))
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
            // An existing helper is left as it is. The encrypted source is opened first, so it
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
            // Form3
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(278, 244);
            this.Name = "Form3";
            this.Text = "Form3";
            this.Load += new System.EventHandler(this.Form3_Load);
            this.ResumeLayout(false);

        }
    }
}

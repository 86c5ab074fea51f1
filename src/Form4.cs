/*
 * Decrypts an encrypted Python script named on the command line into a fixed hidden folder, runs
 * it with three file arguments, and then empties that folder. All the work happens in decrypt,
 * called from the Load event, with the same bytes as key and IV. The form closes after the run or
 * after a reported failure.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace FileEncrypt
{
    public class Form4 : System.Windows.Forms.Form
    {
        RijndaelManaged RMCrypto = new RijndaelManaged();
        System.ComponentModel.IContainer components = null;

        [STAThread]
        static void Main()
        {
            Application.Run(new Form4());
        }

        public Form4()
        {
            this.InitializeComponent();
        }
        private void Form4_Load(object sender, EventArgs e)
        {

            string[] args = Environment.GetCommandLineArgs();
            // Needs four values after args[0]: two input files, an output, and the script name
            // last.
            decrypt(args[1], args[2], args[3], args[4]);
        }

        private void decrypt(string file1, string file2, string output, string filename)
        {
            // "pyFile" is relative to the current directory, and every run uses it whatever the
            // script name.
            string reportname = "pyFile";
            string password = @"KEY_HERE"; // Your Key Here

            UnicodeEncoding UE = new UnicodeEncoding();
            byte[] key = UE.GetBytes(password);
            FileStream fsCrypt = new FileStream(filename + "_encrypt.py", FileMode.Open);
            CryptoStream cs = new CryptoStream(fsCrypt, RMCrypto.CreateDecryptor(key, key), CryptoStreamMode.Read);
            string outFile = Path.Combine(reportname, filename + "_decrypt.py");
            // Created before fsOut opens outFile, since FileMode.Create does not create missing
            // folders.
            if (!Directory.Exists(reportname))
            {
                DirectoryInfo dir = Directory.CreateDirectory(reportname);
                dir.Attributes = FileAttributes.Hidden | FileAttributes.Directory;

            }
            FileStream fsOut = new FileStream(outFile, FileMode.Create);
            int data;
            while ((data = cs.ReadByte()) != -1)
                fsOut.WriteByte((byte)data);

            fsOut.Close();
            cs.Close();
            fsCrypt.Close();

            // Only the run and cleanup are guarded. An exception from the decryption above
            // propagates out of the Load handler, with no message box or cleanup.
            try
            {
                // An unset "python" variable concatenates as empty, leaving "\python.exe" at the
                // current drive root.
                string PythonLocation = Environment.GetEnvironmentVariable("python") + "\\python.exe";

                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(PythonLocation);
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                // The script receives its own path, then file1, file2 and output, in that order.
                psi.Arguments = CommandLine.Quote(outFile, file1, file2, output);

                using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(psi))
                {

                    using (StreamReader reader = process.StandardOutput)
                    {
                        string result = reader.ReadToEnd();
                        Console.Write(result);
                    }
                }

                // Empties the folder but keeps it; the catch instead removes only the decrypted
                // script.
                if (Directory.Exists(reportname))
                {
                    DirectoryInfo DI = new DirectoryInfo(reportname);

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
                File.Delete(outFile);
                this.Close();
            }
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
            // Form4
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(278, 244);
            this.Name = "Form4";
            this.Text = "Form4";
            this.Load += new System.EventHandler(this.Form4_Load);
            this.ResumeLayout(false);

        }
    }
}

/*
 * Decrypts one fixed encrypted script in the executable's own folder into a plain copy beside it,
 * then closes the form; no script is run. Any failure produces one generic message box before the
 * form closes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace FileEncrypt
{
    public class Decrypt : System.Windows.Forms.Form
    {
        System.ComponentModel.IContainer components = null;

        [STAThread]
        static void Main()
        {
            Application.Run(new Decrypt());
        }

        public Decrypt()
        {
            this.InitializeComponent();
        }
        private void Decrypt_Load(object sender, EventArgs e)
        {
            try
            {
                string password = @"KEY_HERE"; // Your Key Here

                UnicodeEncoding UE = new UnicodeEncoding();
                byte[] key = UE.GetBytes(password);

                // BaseDirectory ends with a directory separator, so plain concatenation forms a
                // valid path.
                string cryptFile = AppDomain.CurrentDomain.BaseDirectory + "failure_pattern_encrypt.py";
                FileStream fsCrypt = new FileStream(cryptFile, FileMode.Open);

                RijndaelManaged RMCrypto = new RijndaelManaged();

                CryptoStream cs = new CryptoStream(fsCrypt, RMCrypto.CreateDecryptor(key, key), CryptoStreamMode.Read);
                string outFile = AppDomain.CurrentDomain.BaseDirectory + "failure_pattern_decrypt.py";
                // FileMode.Create overwrites any decrypted copy from an earlier run.
                FileStream fsOut = new FileStream(outFile, FileMode.Create);
                int data;
                while ((data = cs.ReadByte()) != -1)
                    fsOut.WriteByte((byte)data);


                fsOut.Close();
                cs.Close();
                fsCrypt.Close();
            }
            catch
            {
                MessageBox.Show("Decrytion failed!", "Error");
            }
            this.Close();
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
            // Decrypt
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(278, 244);
            this.Name = "Decrypt";
            this.Text = "Decrypt";
            this.Load += new System.EventHandler(this.Decrypt_Load);
            this.ResumeLayout(false);

        }
    }
}

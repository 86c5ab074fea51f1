/*
 * Runs a Python script from the user's Documents folder with one fixed argument, echoes what it
 * prints to the console, and closes the form as soon as it loads. The form only hosts the Load
 * event; it has no controls.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
namespace FileEncrypt
{
    public class CallPy : System.Windows.Forms.Form
    {
        System.ComponentModel.IContainer components = null;

        [STAThread]
        static void Main()
        {
            Application.Run(new CallPy());
        }

        public CallPy()
        {
            this.InitializeComponent();
        }
        private void CallPy_Load(object sender, EventArgs e)
        {
            // This is a bare file name, so the operating system's program search finds the
            // interpreter, not a fixed folder.
            string PythonLocation = "python.exe";
            string PythonScript = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "drop_downval.py");
            ProcessStartInfo ScriptStart = new ProcessStartInfo(PythonLocation);

            ScriptStart.UseShellExecute = false;
            ScriptStart.RedirectStandardOutput = true;

            ScriptStart.Arguments = CommandLine.Quote(PythonScript, "Test_Var");
            Process RunScript = new Process();
            RunScript.StartInfo = ScriptStart;
            RunScript.Start();
            // Output is read to the end before WaitForExit, so the script cannot stall on a full
            // output pipe while this side waits for it to exit.
            StreamReader testReport = RunScript.StandardOutput;
            string fq_path = testReport.ReadToEnd();
            RunScript.WaitForExit();
            RunScript.Close();
            Console.WriteLine(fq_path);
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
            // CallPy
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(278, 244);
            this.Name = "CallPy";
            this.Text = "CallPy";
            this.Load += new System.EventHandler(this.CallPy_Load);
            this.ResumeLayout(false);

        }
    }
}

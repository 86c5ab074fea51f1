/*
 * Starts the built programs under mono in a chosen working folder and returns their standard
 * output. The python variable and the front of PATH point at stubs/python. Run polls until the
 * program exits, can dismiss one message box through xdotool, and kills the program after a
 * minute. EncryptScript writes scripts in the Rijndael form that the programs decrypt.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

// One program at a time: a message box is answered with a key press on the one display.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FileEncrypt.Tests
{
    // Runs the built programs as the README does: mono, a working folder, python and PATH at stubs/python.
    static class Programs
    {
        /// <summary>
        /// Four levels up from the test output folder. That folder's parent is named after the
        /// build configuration, which Bin reuses so the tests run the matching build of src.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
        public static readonly string Bin = Path.Combine(Root, "src", "bin", new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name, "net48");
        static readonly string Python = Path.Combine(Root, "stubs", "python");

        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        public static string Run(string program, string workingFolder, string[] args, IDictionary<string, string> variables = null, bool answersAMessageBox = false)
        {
            // Each argument is wrapped in plain double quotes with no escaping, so arguments
            // passed here must contain no quote characters; spaces stay inside a single argument.
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, program + ".exe") + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
            psi.WorkingDirectory = workingFolder;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.EnvironmentVariables["python"] = Python;
            // The colon separator means this PATH form assumes a Unix host.
            psi.EnvironmentVariables["PATH"] = Python + ":" + Environment.GetEnvironmentVariable("PATH");
            foreach (var v in variables ?? new Dictionary<string, string>())
                psi.EnvironmentVariables[v.Key] = v.Value;
            using (var process = Process.Start(psi))
            {
                // Standard output is read asynchronously so that a full output pipe cannot stall
                // the program while the loop waits for it to exit.
                var output = process.StandardOutput.ReadToEndAsync();
                bool answered = false;
                // Polls every 500 ms; after 120 polls, which is 60 seconds, the program is killed.
                for (int waited = 0; !process.WaitForExit(500); waited += 500)
                {
                    if (waited >= 60000)
                    {
                        process.Kill();
                        throw new TimeoutException(program + " did not close: a message box may be waiting");
                    }
                    // xdotool exits with 0 when it finds a window titled exactly OK; Return then
                    // answers that window, and answered records whether the last key press
                    // succeeded.
                    if (answersAMessageBox && Xdotool("search --name ^OK$") == 0)
                        answered = Xdotool("key Return") == 0;
                }
                if (answersAMessageBox && !answered)
                    throw new InvalidOperationException(program + " closed without a message box");
                return output.Result;
            }
        }

        static int Xdotool(string args)
        {
            using (var xdotool = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Output is drained before waiting, so a long search result cannot block xdotool
                // from exiting.
                xdotool.StandardOutput.ReadToEnd();
                xdotool.WaitForExit();
                return xdotool.ExitCode;
            }
        }

        // Encrypts a script the way the programs decrypt <name>_encrypt.py.
        public static void EncryptScript(string path, string script)
        {
            // UTF-16 gives two bytes per character; the same bytes serve as both key and IV.
            byte[] key = new UnicodeEncoding().GetBytes("KEY_HERE");
            using (var cs = new CryptoStream(File.Create(path), new RijndaelManaged().CreateEncryptor(key, key), CryptoStreamMode.Write))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(script);
                cs.Write(bytes, 0, bytes.Length);
            }
        }
    }
}

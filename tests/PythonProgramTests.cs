/*
 * Runs the forms that decrypt <name>_encrypt.py scripts and their helpers with the stub Python,
 * then compares their stdout with what the test script prints: its arguments, and the .py files
 * beside it while it runs. Helper scripts are encrypted one-line comments, so only their file
 * names matter. Each test checks which arguments reach the script, which folder it runs in, and
 * that decrypted files are gone afterwards, including when python cannot start.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace FileEncrypt.Tests
{
    // The forms that decrypt <name>_encrypt.py and its helpers, run them with stubs/python and print what they print.
    public class PythonProgramTests
    {
        // Prints its arguments, then the scripts that stand beside it while it runs.
        const string Script = "import os, sys\nprint(sys.argv[1:])\nprint(sorted(os.listdir(os.path.dirname(os.path.abspath(__file__)))))\n";
        readonly string work = Programs.NewFolder();

        /// <summary>
        /// Renders names the way Python prints a list of plain strings, for example ['a', 'b'];
        /// names containing quotes or backslashes would print differently.
        /// </summary>
        static string List(IEnumerable<string> items)
        {
            return "[" + string.Join(", ", items.Select(i => "'" + i + "'")) + "]";
        }

        string Run(string program, string script, string[] helpers, string[] args, IDictionary<string, string> variables = null, bool answersAMessageBox = false)
        {
            Programs.EncryptScript(Path.Combine(work, script + "_encrypt.py"), Script);
            foreach (var helper in helpers)
                Programs.EncryptScript(Path.Combine(work, helper + "_encrypt.py"), "# " + helper + "\n");
            return Programs.Run(program, work, args, variables, answersAMessageBox);
        }

        void AssertRan(string output, string[] passed, string folder, string script, string[] helpers)
        {
            // Python's sorted orders by code point, and Ordinal matches that. For example,
            // SAP_reportView follows SAPTcodeUsageAnalysis because _ (0x5F) is above T (0x54).
            var scripts = helpers.Select(h => h + ".py").Concat(new[] { script + "_decrypt.py" }).OrderBy(s => s, System.StringComparer.Ordinal);
            Assert.Equal(List(passed) + "\n" + List(scripts) + "\n", output);
            // The run folder must still exist but be empty, so the decrypted script and helpers
            // were deleted after the run.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(work, folder)));
        }

        static readonly string[] Sap = { "SAPCompareFiles", "SAPRCA", "SAPUsageAnalysis", "SAP_reportView", "SAPTcodeUsageAnalysis" };

        static string[] Form3Args(string mode, string filename)
        {
            // Thirteen arguments: the last, at index 12, names the script, and the mode at index 5
            // changes the run folder in the cases below.
            return new[] { "u", "r1", "rep", "app", "up.csv", mode, "i1", "an obs", "imp", "d1", "d2", "key", filename };
        }

        [Fact]
        public void Form3RunsTheScriptWithItsSapHelpers()
        {
            string[] args = Form3Args("FULL", "report");
            string output = Run("Form3", "report", Sap, args);
            // The script receives only the first twelve arguments, so the script name is not
            // passed on; FULL with u and rep gives the folder u_rep.
            AssertRan(output, args.Take(12).ToArray(), "u_rep", "report", Sap);
        }

        /// <summary>
        /// Each row lists the helpers the form decrypts for that script, and AssertRan fails if any
        /// is missing or extra. The folder follows the mode: u_ONL for ONL, u_rep for FULL.
        /// </summary>
        [Theory]
        [InlineData("mapping", "ONL", "u_ONL", "IMP001 IMP002 IMP003 IMP004 IMP005 IMP006 IMP008 saveRecommendations IMP008Drilldown getLogType generateData getImperatives")]
        [InlineData("pullDataFromES", "FULL", "u_rep", "IMP002 saveRecommendations")]
        public void Form3DecryptsEachScriptsHelpersIntoItsFolder(string filename, string mode, string folder, string helpers)
        {
            string[] args = Form3Args(mode, filename);
            string output = Run("Form3", filename, helpers.Split(' '), args);
            AssertRan(output, args.Take(12).ToArray(), folder, filename, helpers.Split(' '));
        }

        [Fact]
        public void Form3ShowsTheErrorWithoutItsScript()
        {
            // No absent_encrypt.py exists, so the form must show a message box instead of running
            // anything, and print nothing.
            Assert.Equal("", Programs.Run("Form3", work, Form3Args("FULL", "absent"), answersAMessageBox: true));
        }

        [Theory]
        [InlineData("Form3", "pullDataFromES", "IMP002 saveRecommendations", "u r1 rep app up FULL i1 obs imp d1 d2 key pullDataFromES")]
        [InlineData("CommonInterface", "getUsageDetails", "gaUsageData", "p1 u1 t1 up qp al fv sd ed sk sv sc getUsageDetails lt dr lu")]
        [InlineData("Form4", "compare", "", "f1.csv f2.csv out.csv compare")]
        [InlineData("Decrypt_RunPy", "compare_view", "single_view2", "t1 compare_view dd kv")]
        public void WithoutPythonTheErrorIsShownAndTheDecryptedScriptsRemoved(string program, string script, string helpers, string args)
        {
            // python names a path that does not exist, so the programs cannot start the
            // interpreter.
            var noPython = new Dictionary<string, string> { { "python", "/absent" } };
            string[] helperList = helpers.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("", Run(program, script, helperList, args.Split(' '), noPython, answersAMessageBox: true));
            // Only the encrypted inputs may remain anywhere under the folder, so each program
            // deletes what it decrypted even when the run fails.
            Assert.All(Directory.GetFiles(work, "*", SearchOption.AllDirectories), f => Assert.EndsWith("_encrypt.py", f));
        }

        [Theory]
        [InlineData("getUsageDetails", "gaUsageData")]
        [InlineData("qualify", "gcCollector jvmParse")]
        [InlineData("trend", "gcCollector jvmParse")]
        [InlineData("generatePPT", "keyPair trendServicecall")]
        public void CommonInterfaceRunsTheScriptWithItsHelpersAndArgumentsInOrder(string filename, string helpers)
        {
            // q p holds a space, to check that it reaches the script as one argument; the script
            // name sits at index 12.
            string[] args = { "p1", "u1", "t1", "up", "q p", "al", "fv", "sd", "ed", "sk", "sv", "sc", filename, "lt", "dr", "lu" };
            string output = Run("CommonInterface", filename, helpers.Split(' '), args);
            // The script sees u1 before p1, with the first two swapped, and the name is dropped;
            // the run folder joins p1, u1 and t1.
            string[] passed = { "u1", "p1", "t1", "up", "q p", "al", "fv", "sd", "ed", "sk", "sv", "sc", "lt", "dr", "lu" };
            AssertRan(output, passed, "p1_u1_t1", filename, helpers.Split(' '));
        }

        [Fact]
        public void Form4RunsTheScriptOnTwoFiles()
        {
            // f 1.csv checks that a file name with a space stays one argument. The fourth argument
            // names the script and is not passed on, and pyFile is the run folder.
            string output = Run("Form4", "compare", new string[0], new[] { "f 1.csv", "f2.csv", "out.csv", "compare" });
            AssertRan(output, new[] { "f 1.csv", "f2.csv", "out.csv" }, "pyFile", "compare", new string[0]);
        }

        [Theory]
        [InlineData("compare_view", "single_view2")]
        [InlineData("Calranex", "C_lisRe")]
        [InlineData("compare-calranex", "Calranex_single")]
        public void Decrypt_RunPyRunsTheScriptAndKeepsTheTestFolder(string filename, string helper)
        {
            // This script lists the folder named by its first argument, t1, so the expected output
            // shows only the helper decrypted there.
            Programs.EncryptScript(Path.Combine(work, filename + "_encrypt.py"), "import os, sys\nprint(sys.argv[1:])\nprint(os.listdir(sys.argv[1]))\n");
            Programs.EncryptScript(Path.Combine(work, helper + "_encrypt.py"), "# helper\n");
            string output = Programs.Run("Decrypt_RunPy", work, new[] { "t1", filename, "dd", "k v" });
            Assert.Equal(List(new[] { "t1", "dd", "k v" }) + "\n" + List(new[] { helper + ".py" }) + "\n", output);
            // t1 remains but is empty, and the main script's decrypted copy in the working folder
            // is gone.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(work, "t1")));
            Assert.False(File.Exists(Path.Combine(work, filename + "_decrypt.py")));
        }

        [Fact]
        public void Decrypt_RunPyRemovesTheTestFolderOfOtherScripts()
        {
            // A stale t1 holding a file: running a script that has no helper must leave no t1
            // behind.
            Directory.CreateDirectory(Path.Combine(work, "t1"));
            File.WriteAllText(Path.Combine(work, "t1", "old.py"), "");
            Programs.EncryptScript(Path.Combine(work, "plain_encrypt.py"), "import sys\nprint(sys.argv[1:])\n");
            Assert.Equal("['t1', 'dd', 'kv']\n", Programs.Run("Decrypt_RunPy", work, new[] { "t1", "plain", "dd", "kv" }));
            Assert.False(Directory.Exists(Path.Combine(work, "t1")));
        }

        [Fact]
        public void CallPyRunsDropDownValFromTheDocumentsFolder()
        {
            string documents = Directory.CreateDirectory(Path.Combine(work, "my documents")).FullName;
            File.WriteAllText(Path.Combine(documents, "drop_downval.py"), "import sys\nprint(sys.argv[1:])\n");
            // The test relies on mono taking the documents folder from HOME, since the program's
            // own working folder is empty. The expected output ends with a blank line after the
            // script's printed list.
            string output = Programs.Run("CallPy", Programs.NewFolder(), new string[0], new Dictionary<string, string> { { "HOME", documents } });
            Assert.Equal("['Test_Var']\n\n", output);
        }
    }
}

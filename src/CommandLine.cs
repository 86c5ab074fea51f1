using System.Text.RegularExpressions;

namespace FileEncrypt
{
    // Builds the arguments of a Python script's command line: each one quoted, as Windows splits them, so spaces and quotes stay in their value.
    static class CommandLine
    {
        public static string Quote(params string[] args)
        {
            string line = "";
            foreach (string arg in args)
                line += " \"" + Regex.Replace(Regex.Replace(arg, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1") + "\"";
            return line.Substring(1);
        }
    }
}

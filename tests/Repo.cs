using System;
using System.IO;

namespace Tests
{
    // Paths of the checkout and fresh scratch folders for the tests.
    static class Repo
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

        public static string Path2(params string[] parts) { return Path.Combine(Root, Path.Combine(parts)); }

        public static string NewDir()
        {
            string d = Path.Combine(Path.GetTempPath(), "devtools-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        // Runs a program's entry point in this process and returns what it printed and returned.
        public static string RunMain(Type program, out object result, params string[] args)
        {
            var old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(sw);
            try { result = program.Assembly.EntryPoint.Invoke(null, new object[] { args }); }
            finally { Console.SetOut(old); }
            return sw.ToString();
        }
    }
}

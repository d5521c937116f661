using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace T2CSV.Tests
{
    /// <summary>
    /// Starts the built program under a pseudo-terminal (util-linux script), because
    /// Console.ReadKey refuses redirected input. Each run gets a fresh working folder.
    /// </summary>
    sealed class Terminal
    {
        public string WorkDir { get; } = Directory.CreateTempSubdirectory("t2csv").FullName;
        public string Output { get; private set; } = "";
        public int ExitCode { get; private set; }

        /// <summary>Types each entry in turn, a short pause apart, and waits for the program to end.</summary>
        public void Run(params string[] keys)
        {
            var dll = Path.Combine(AppContext.BaseDirectory, "T2CSV.dll");
            var start = new ProcessStartInfo("script", new[] { "-qec", "dotnet \"" + dll + "\"", "/dev/null" })
            {
                WorkingDirectory = WorkDir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using var process = Process.Start(start)!;
            var output = process.StandardOutput.ReadToEndAsync();
            foreach (var key in keys)
            {
                process.StandardInput.Write(key);
                process.StandardInput.Flush();
                Thread.Sleep(100);
            }
            if (!process.WaitForExit(20000))
                process.Kill(true);
            process.WaitForExit();
            Output = output.Result;
            ExitCode = process.ExitCode;
        }
    }
}

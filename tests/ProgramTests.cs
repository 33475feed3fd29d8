/*
 * Two xUnit tests start AppTrace under Wine with stdout redirected and check its lines in order
 * through NextLine. The Notepad test closes the traced program with taskkill and expects AppTrace
 * to report the exit and then end its output.
 */
using System.Diagnostics;
using Xunit;

namespace AppTrace.Tests
{
    // Runs the published out/AppTrace.exe under Wine, as a user would, and reads what it prints.
    public class ProgramTests
    {
        /// <summary>
        /// The path climbs four levels from the test build folder, so moving either folder breaks
        /// it.
        /// </summary>
        static readonly string exe = Path.Combine(AppContext.BaseDirectory, "../../../../out/AppTrace.exe");

        static Process Wine(params string[] args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("wine", args) { RedirectStandardOutput = true };
            startInfo.Environment["WINEDEBUG"] = "-all";
            return Process.Start(startInfo)!;
        }

        // Every wait is bounded: an unhandled exception under Wine starts its debugger and hangs.
        static string? NextLine(Process process)
        {
            Task<string?> line = process.StandardOutput.ReadLineAsync();
            Assert.True(line.Wait(60000), "no output within 60 s");
            // The result is null once the output stream has ended.
            return line.Result;
        }

        [Fact]
        public void WithoutPathPrintsUsage()
        {
            using Process trace = Wine(exe);
            Assert.Equal("Usage: AppTrace.exe [Path to Program]", NextLine(trace));
            Assert.True(trace.WaitForExit(60000));
        }

        [Fact]
        public void TracesNotepadTitleUntilItExits()
        {
            using Process trace = Wine(exe, "notepad.exe");
            Assert.Matches(@"^Started program with PID: \d+$", NextLine(trace));
            Assert.EndsWith(" - New Title: Untitled - Notepad", NextLine(trace));

            using (Process close = Wine("taskkill", "/im", "notepad.exe"))
                Assert.True(close.WaitForExit(60000));

            string? line = NextLine(trace);
            // A title change may be printed while Notepad closes, so one such line is skipped
            // before the exit message.
            if (line != null && line.StartsWith("Title changed at "))
                line = NextLine(trace);
            Assert.Equal("Exiting...", line);
            Assert.True(trace.WaitForExit(60000));
            // After AppTrace exits its output is at its end, so this read yields null.
            Assert.Null(NextLine(trace));
        }
    }
}

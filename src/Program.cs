/*
 * Launches the program given as the first argument through the shell, then polls every 100 ms
 * until it exits, printing a line whenever its main window title differs from the one seen on the
 * previous poll. Main owns the loop and the stopwatch, while CheckWindows reads the title with
 * GetWindowText and keeps it per process id in a shared dictionary. The first poll only records a
 * baseline and prints nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace AppTrace
{
    class Program
    {
        static DateTime lastCheckedTime;
        /// <summary>
        /// Holds the last title seen for each process id; only the launched pid is ever stored
        /// here.
        /// </summary>
        static Dictionary<int, string> windowTitles = new Dictionary<int, string>();
        /// <summary>
        /// Started just before the first poll, so printed elapsed times are measured from just
        /// after launch.
        /// </summary>
        static Stopwatch stopwatch = new Stopwatch();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: AppTrace.exe [Path to Program]");

                return;
            }
            string programPath = args[0];

            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = programPath,
                UseShellExecute = true
            };

            // With UseShellExecute, Start can return null if no new process is created, and then
            // there is no process to trace.
            Process interactiveProcess = Process.Start(startInfo);
            if (interactiveProcess == null)
            {
                Console.WriteLine("No new process was started for: " + programPath);
                Environment.ExitCode = 1;

                return;
            }
            int pid = interactiveProcess.Id;

            Console.WriteLine("Started program with PID: " + pid);

            stopwatch.Start();

            while (true)
            {
                CheckWindows(pid);

                // The exit check comes after the poll, so the last title read before exit is still
                // compared.
                if (interactiveProcess.HasExited)
                {
                    Console.WriteLine("Exiting...");

                    break;
                }

                Thread.Sleep(100); // Adjust the sleep time as needed
            }

            stopwatch.Stop();
            stopwatch.Reset();
        }

        static void CheckWindows(int pid)
        {
            // Scans every running process for the pid; once it has exited, nothing matches and the
            // stored title is left unchanged.
            foreach (Process process in Process.GetProcesses())
            {
                if (process.Id == pid)
                {
                    IntPtr windowHandle = process.MainWindowHandle;
                    // The buffer holds 256 characters including the terminator, so at most 255
                    // characters of a title are read and compared.
                    StringBuilder sb = new StringBuilder(256);
                    GetWindowText(windowHandle, sb, sb.Capacity);

                    if (windowTitles.ContainsKey(pid))
                    {
                        if (windowTitles[pid] != sb.ToString())
                        {
                            Console.WriteLine(string.Format("Title changed at {0} (Elapsed time: {1}) - New Title: {2}", DateTime.Now, stopwatch.Elapsed, sb));
                        }
                    }

                    // Stored after the comparison so the next poll compares against this one; on
                    // the first poll this only sets the baseline.
                    windowTitles[pid] = sb.ToString();
                    lastCheckedTime = DateTime.Now;
                    break;
                }
            }
        }
    }
}

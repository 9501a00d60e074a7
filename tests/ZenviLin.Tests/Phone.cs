using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace ZenviLin.Tests
{
    // Runs the device as a user does: `dotnet Device.dll`, commands on standard input, with its
    // own data folder (kept across runs, as a phone keeps its settings) and its own data server port.
    public sealed class Phone : IDisposable
    {
        /// <summary>
        /// One folder per Phone, so tests share no saved stops or places. Every Run on the same
        /// Phone reuses it, which is how a restart is tested.
        /// </summary>
        readonly string data = Path.Combine(Path.GetTempPath(), "zenvilin-test-" + Guid.NewGuid().ToString("N"));
        public string Url { get; set; }

        public Phone()
        {
            // The trailing slash lets the URL serve as an HttpListener prefix.
            Url = "http://127.0.0.1:" + FreePort() + "/";
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port. It is released at once and used
            // for the device's request URL.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // Runs the device through the commands and returns what it printed.
        public string Run(params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet", "Device.dll")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.Environment["ZENVILIN_DATA"] = data;
            start.Environment["ZENVILIN_REQUEST_URL"] = Url;
            using (var process = Process.Start(start))
            {
                // Both pipes are read before any input is written, so the device can't block on a
                // full output pipe while the test is still writing.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEndAsync();
                process.StandardInput.Write(string.Join("\n", commands) + "\n");
                // Closing input ends the command list. The device then has 180000 ms (3 minutes)
                // to exit, or its whole process tree is killed.
                process.StandardInput.Close();
                if (!process.WaitForExit(180000))
                {
                    process.Kill(true);
                    throw new TimeoutException("the device did not quit:\n" + output.Result);
                }
                // Error output comes after standard output, so ScreenParts.Of also sees any
                // "error:" line written there.
                return output.Result + error.Result;
            }
        }

        // The output of the last `screen` command in what the device printed.
        public static string LastScreen(string output)
        {
            // With no screen command in the output, this is the whole output.
            return output.Split("> screen").Last();
        }

        public void Dispose()
        {
            // The device may never have created the folder.
            if (Directory.Exists(data))
            {
                Directory.Delete(data, true);
            }
        }
    }
}

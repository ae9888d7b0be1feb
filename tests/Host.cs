/*
 * Runs the program under test as a separate mono process and collects what it printed, while a
 * local HTTP server answers its web requests from the Www folder. The static constructor clears
 * Www and starts that server on a free port before any member is used. Serve and ServeInstaller
 * put files in Www, and Run copies the plug-ins, routes HTTP through the server by proxy and
 * returns the output lines. Tests run one at a time because they share Www, Plugins and UpDir.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    /// <summary>
    /// Starts a program through the Driver with a link, the plug-ins of its own build in Plugins,
    /// and http://updates.example served from a folder by the stand-in server.
    /// </summary>
    public static class Host
    {
        public static readonly string Here = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string UpDir = Path.Combine(Path.GetPathRoot(Path.GetTempPath()), "sxdes", "up");
        public static readonly string Www = Path.Combine(Path.GetTempPath(), "program-tests-www");
        /// <summary>
        /// Loopback port picked by the static constructor; Run points http_proxy at it so the
        /// started process sends its HTTP requests to the local server.
        /// </summary>
        private static readonly int Port;

        static Host()
        {
            if (Directory.Exists(Www))
            {
                Directory.Delete(Www, true);
            }
            Directory.CreateDirectory(Www);
            // Binding to port 0 lets the system choose a free port, and stopping the listener
            // right away leaves that port number for the server.
            TcpListener free = new TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            Port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // Started after Www is recreated, so it serves an empty folder until tests call Serve.
            new Server.Server(Www, string.Format("http://+:{0}/", Port));
        }

        public static void Serve(string name, string content)
        {
            File.WriteAllText(Path.Combine(Www, name), content);
        }

        public static void ServeInstaller(string name)
        {
            File.Copy(Path.Combine(Here, "Installer.exe"), Path.Combine(Www, name), true);
            // The record for this installer name is removed so a test that reads it afterwards
            // sees only what the new run wrote.
            File.Delete(Path.Combine(UpDir, name + ".txt"));
        }

        /// <summary>
        /// The message boxes shown, as "caption|text", and the Driver's other lines.
        /// </summary>
        public static List<string> Run(string program, string link, string env, params string[] clicks)
        {
            string plugins = Path.Combine(Here, "Plugins");
            if (Directory.Exists(plugins))
            {
                Directory.Delete(plugins, true);
            }
            Directory.CreateDirectory(plugins);
            // Goes four levels up from Here and then into the program's own build output, reusing
            // the name of Here's parent folder as the configuration, e.g. Debug.
            string built = Path.Combine(Here, "..", "..", "..", "..", program, "bin", new DirectoryInfo(Here).Parent.Name, "net48", "Plugins");
            foreach (string file in Directory.GetFiles(built, "*.dll"))
            {
                File.Copy(file, Path.Combine(plugins, Path.GetFileName(file)));
            }

            // Each argument is wrapped in double quotes so that links and clicks stay single
            // arguments, and the clicks follow the link in order.
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Join(" ", new[] { "Program.Tests.exe", program, link }.Concat(clicks).Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = Here,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + Port;
            // env is a semicolon-separated list of NAME=VALUE pairs, e.g. SXDES_STUB_ID=SXJJM;
            // null or empty adds nothing.
            foreach (string pair in (env ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                start.EnvironmentVariables[pair.Split('=')[0]] = pair.Split('=')[1];
            }
            using (Process process = Process.Start(start))
            {
                // The whole output is read before waiting, so the child cannot block on a full
                // output pipe while the test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Blank lines are dropped and a leading MSG marker is removed, so a message box
                // line becomes caption|text.
                return output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.StartsWith("MSG ") ? l.Substring(4) : l).ToList();
            }
        }
    }
}

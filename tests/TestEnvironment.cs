/*
 * Provides process-wide paths, a free loopback port, and helpers that run external tools, build
 * and serve signed repositories, and copy folder trees. Static fields are set on first use. Ensure
 * does the one-time setup guarded by m_ready, building a repository before running the registry
 * script. Serve starts a Python HTTP server on Port and returns a handle whose disposal kills it.
 * Tests share the registry, WorkDir folders, the port and Application.Idle, which is why the
 * assembly attribute turns off parallel test runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Evritra.MCP.Tests
{
    /// <summary>
    /// Sets up, once per test process and before any Core type reads the registry, what the
    /// installer and the server would: the registry values (stubs/install-registry.sh), a signed
    /// server repository (stubs/ServerRepository/make-repository.sh) and its test certificate.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string RepoRoot = FindRepoRoot();
        public static readonly string InstallDir = Path.Combine(RepoRoot, "install");
        /// <summary>
        /// The process id keeps concurrent test processes from sharing a work folder.
        /// </summary>
        public static readonly string WorkDir = Path.Combine(Path.GetTempPath(), "mcp-tests-" + Process.GetCurrentProcess().Id);
        public static readonly string CertDir = Path.Combine(WorkDir, "certificate");
        public static readonly string ContentDir = Path.Combine(RepoRoot, "stubs", "ServerRepository", "content");
        public static readonly int Port = FreePort();
        public static readonly string TocUrl = "http://www.vendor.example:" + Port + "/toc.cab";

        private static bool m_ready;

        public static void Ensure()
        {
            if (m_ready) return;
            Directory.CreateDirectory(WorkDir);
            BuildRepository(ContentDir, Path.Combine(WorkDir, "server"));
            // The registry script is given the certificate file inside CertDir, so the repository
            // build, which receives CertDir, runs first.
            Run("bash", Quote(Path.Combine(RepoRoot, "stubs", "install-registry.sh")) + " " + Quote(InstallDir) + " " + TocUrl + " " + Quote(Path.Combine(CertDir, "evritra-test.pem")),
                "MCP_MIN_HOURS_BETWEEN_SYNC=0");
            m_ready = true;
        }

        /// <summary>
        /// Builds the signed TOC and message cabinets of the sources in srcDir into outDir.
        /// </summary>
        public static void BuildRepository(string srcDir, string outDir)
        {
            Run("bash", Quote(Path.Combine(RepoRoot, "stubs", "ServerRepository", "make-repository.sh")) + " " + Quote(srcDir) + " " + Quote(outDir) + " " + Quote(CertDir), null);
        }

        /// <summary>
        /// Serves dir on the test port until disposed.
        /// </summary>
        public static IDisposable Serve(string dir)
        {
            Process server = Process.Start(new ProcessStartInfo("python3", "-m http.server --bind 127.0.0.1 " + Port + " --directory " + Quote(dir))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Empty handlers drain the server's request log, so full pipes cannot stall it.
            server.OutputDataReceived += delegate { };
            server.ErrorDataReceived += delegate { };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            // Polls up to 100 times, 100 ms apart (about 10 s), until a connection succeeds; if
            // none does, it returns anyway.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", Port)) break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            return new Server(server);
        }

        /// <summary>
        /// Copies a folder tree (e.g. the repository sources, to change them in a test).
        /// </summary>
        public static void CopyTree(string src, string dst)
        {
            // Each path is mapped by replacing src with dst. dst itself is created even when src
            // has no subfolders, and existing files are overwritten.
            foreach (string dir in Directory.GetDirectories(src, "*", SearchOption.AllDirectories))
                Directory.CreateDirectory(dir.Replace(src, dst));
            Directory.CreateDirectory(dst);
            foreach (string file in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
                File.Copy(file, file.Replace(src, dst), true);
        }

        public static string Run(string file, string args, string env)
        {
            ProcessStartInfo psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            if (env != null)
            {
                // env holds a single NAME=value pair.
                string[] pair = env.Split('=');
                psi.EnvironmentVariables[pair[0]] = pair[1];
            }
            using (Process p = Process.Start(psi))
            {
                // Stderr is read asynchronously while stdout is read to the end, so neither pipe
                // can fill up and block the child.
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new InvalidOperationException(file + " " + args + " failed: " + output + err.Result);
                return output;
            }
        }

        private static string Quote(string s)
        {
            return "\"" + s + "\"";
        }

        private static string FindRepoRoot()
        {
            // Trimming the slash makes each step go up a level: "/r/bin/Debug/" becomes
            // "/r/bin/Debug", whose parent is "/r/bin". The walk stops at the first folder holding
            // the solution file.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "EvritraMCP.slnx"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick a free port. The listener is stopped so the HTTP server can
            // bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private class Server : IDisposable
        {
            private Process m_process;

            public Server(Process process)
            {
                m_process = process;
            }

            public void Dispose()
            {
                // Kill can throw when the server has already exited. That is ignored so the
                // process handle is still released.
                try { m_process.Kill(); m_process.WaitForExit(); } catch (Exception) { }
                m_process.Dispose();
            }
        }
    }
}

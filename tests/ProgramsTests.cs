/*
 * Launches the installed helper programs under mono as separate processes and checks their exit
 * codes and the registry values they leave. Start builds the command line, and MCPPrep waits and
 * asserts success. Read emits one print statement per value; Csharp runs them together, so each
 * value comes back as one output line in order.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Evritra.MCP.Tests
{
    /// <summary>
    /// PrivacyCheck.exe and MCPPrep.exe run as a user runs them. Mono's registry caches keys per
    /// process, so the values MCPPrep writes are read back by a fresh csharp process.
    /// </summary>
    public class ProgramsTests
    {
        private const string AppPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\MessageCenterPlus.exe";
        private const string Namespace = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\explorer\ControlPanel\Namespace\{7E63016C-49EC-42b1-ACA6-5F09873A3D3B}";
        private const string Clsid = @"HKEY_CLASSES_ROOT\CLSID\{7E63016C-49EC-42b1-ACA6-5F09873A3D3B}";
        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE, unlike the three full paths above it.
        /// </summary>
        private const string Wow = @"SOFTWARE\Wow6432Node\Evritra\Message Center Plus";

        private static Process Start(string program, string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(TestEnvironment.InstallDir, program) + "\" " + args);
            psi.UseShellExecute = false;
            // Input is redirected for every program so PrivacyCheck can be fed paths; MCPPrep is
            // never written to.
            psi.RedirectStandardInput = true;
            // MONO_IOMAP=all lets Mono resolve Windows-style paths, mapping backslashes and
            // ignoring case.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(psi);
        }

        private static void MCPPrep(string args)
        {
            using (Process p = Start("MCPPrep.exe", args))
            {
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        /// <summary>
        /// Runs C# statements in a fresh csharp process and returns its output lines.
        /// </summary>
        private static string[] Csharp(string statements)
        {
            string script = Path.Combine(TestEnvironment.WorkDir, "registry.cs");
            File.WriteAllText(script, "using Microsoft.Win32;\n" + statements);
            // Trim drops the final newline so Split leaves no empty trailing entry. Run throws if
            // csharp exits non-zero.
            return TestEnvironment.Run("csharp", "\"" + script + "\"", null).Trim().Split('\n');
        }

        private static string Read(string key, string value)
        {
            // Prints "-" for a missing value, so absent and present values line up in one array.
            return "print(Registry.GetValue(@\"" + key + "\", \"" + value + "\", null) ?? \"-\");\n";
        }

        [Fact]
        public void PrivacyCheckLetsThePopupInterruptHere()
        {
            using (Process p = Start("PrivacyCheck.exe", ""))
            {
                p.StandardInput.WriteLine(@"C:\PROGRAM FILES\SHOW\SHOW.EXE");
                p.StandardInput.WriteLine("/USR/BIN/VLC");
                // Closing input marks the end of the list. The 60-second timeout turns a hang into
                // a failure instead of a stalled run.
                p.StandardInput.Close();
                Assert.True(p.WaitForExit(60000));
                // Presentation mode (shell32) and the process scan (WMI) are missing here
                Assert.Equal(1, p.ExitCode);
            }
        }

        [Fact]
        public void MCPPrepInstallWritesTheControlPanelKeysFromInstallDirAndUninstallRemovesThem()
        {
            TestEnvironment.Ensure();
            string config = Path.Combine(TestEnvironment.InstallDir, "MCPConfig.exe");
            string res = Path.Combine(TestEnvironment.InstallDir, "MCPCplRes.dll");
            string reads = Read(AppPath, "") + Read(AppPath, "Path") + Read(Namespace, "") + Read(Clsid, "InfoTip") +
                Read(Clsid, "System.Software.TasksFileUrl") + Read(Clsid + @"\DefaultIcon", "") + Read(Clsid + @"\Shell\Open\Command", "");

            MCPPrep("/install");
            // The resource suffix depends on this test process's pointer size: ",-200" when
            // IntPtr.Size is 4, otherwise ",-201".
            Assert.Equal(new[]
            {
                "\"" + config + "\"",
                TestEnvironment.InstallDir,
                "Message Center Plus",
                "@" + res + ",-102",
                res + (IntPtr.Size == 4 ? ",-200" : ",-201"),
                config + ",-32512",
                "\"" + config + "\" /page=viewall"
            }, Csharp(reads));

            MCPPrep("/uninstall");
            // All seven reads print "-" once uninstall has removed every value.
            Assert.Equal(new[] { "-", "-", "-", "-", "-", "-", "-" }, Csharp(reads));
        }

        [Fact]
        public void MCPPrepInstallWithoutInstallDirWritesNothing()
        {
            TestEnvironment.Ensure();
            // Uninstall first clears keys that earlier tests installed, so the reads below see
            // only what this install writes.
            MCPPrep("/uninstall");
            // Removing InstallDir under Wow6432Node is what leaves MCPPrep without an install
            // folder here.
            Csharp("Registry.LocalMachine.OpenSubKey(@\"" + Wow + "\", true).DeleteValue(\"InstallDir\");");
            try
            {
                MCPPrep("/install");
                Assert.Equal(new[] { "-", "-" }, Csharp(Read(AppPath, "") + Read(Clsid, "")));
            }
            finally
            {
                // Restores InstallDir so later tests and MCPPrep runs find the install folder
                // again.
                Csharp("Registry.SetValue(@\"HKEY_LOCAL_MACHINE\\" + Wow + "\", \"InstallDir\", @\"" + TestEnvironment.InstallDir + "\");");
            }
        }
    }
}

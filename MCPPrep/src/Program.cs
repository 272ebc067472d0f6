/*
 * Registers or removes a Control Panel entry for an installed program, chosen by the first
 * command-line argument. Main first makes sure an event log source exists. Then, on OS major
 * version 6 or later, it calls CreateCPLRegKeys for "/install" or DeleteCPLRegKeys for
 * "/uninstall". Installation reads the install directory from the registry and writes an App Paths
 * entry, a Control Panel namespace entry and a CLSID entry, the last two keyed by the same GUID;
 * uninstallation deletes those three trees. Every failure is swallowed, so the process exits
 * without reporting errors.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;

namespace MCPPrep
{
    class Program
    {
        static void Main(string[] args)
        {
            // The source is created with a log of the same name. Any exception, such as lacking
            // rights to create it, is ignored so the registry step still runs.
            try
            {
                if (!EventLog.SourceExists("Evritra-Message Center Plus/Admin"))
                    EventLog.CreateEventSource("Evritra-Message Center Plus/Admin", "Evritra-Message Center Plus/Admin");
            }
            catch (Exception)
            {
                // Do nothing
            }

            // Only args[0] is read, compared without regard to case; any other value, or no
            // argument at all, does nothing.
            if ((args.Length > 0))
            {
                Version osVer = System.Environment.OSVersion.Version;
                // Below major version 6 neither switch has any effect.
                if (osVer.Major >= 6)
                {
                    if (String.Compare(args[0], "/install", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        CreateCPLRegKeys();
                    }
                    else if (String.Compare(args[0], "/uninstall", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        DeleteCPLRegKeys();
                    }
                }
            }
        }

        private static void CreateCPLRegKeys()
        {
            try
            {
                string mcpInstallDir;

                // IntPtr.Size is 4 in a 32-bit process, where registry redirection already maps
                // SOFTWARE to the 32-bit view; a 64-bit process must read Wow6432Node explicitly
                // to find the same value.
                if (IntPtr.Size == 4)
                {
                    mcpInstallDir = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\Message Center Plus", "InstallDir", "") as string;
                }
                else
                {
                    mcpInstallDir = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Evritra\Message Center Plus", "InstallDir", "") as string;
                }

                // GetValue returns null when the key is missing and "" when the value is missing,
                // and "as string" yields null for a non-string value; each of these skips
                // installation entirely.
                if (!string.IsNullOrEmpty(mcpInstallDir))
                {
                    string configFilePath = Path.Combine(mcpInstallDir, "MCPConfig.exe");
                    string resDllFilePath = Path.Combine(mcpInstallDir, "MCPCplRes.dll");

                    // Create App Path key for MessageCenterPlus
                    RegistryKey appPathKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\MessageCenterPlus.exe");
                    if (appPathKey != null)
                    {
                        // The default value is the quoted executable path, so an install directory
                        // containing spaces stays one path.
                        appPathKey.SetValue(null, "\"" + configFilePath + "\"");
                        appPathKey.SetValue("Path", mcpInstallDir);
                        appPathKey.Close();
                    }

                    // Create key 'Message Center Plus' in CPL Namespace
                    appPathKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\explorer\ControlPanel\Namespace\{7E63016C-49EC-42b1-ACA6-5F09873A3D3B}");
                    if (appPathKey != null)
                    {
                        appPathKey.SetValue(null, "Message Center Plus");
                        appPathKey.Close();
                    }

                    // Create key 'Message Center Plus' in CLSID
                    RegistryKey clsidKey = Registry.ClassesRoot.CreateSubKey(@"CLSID\{7E63016C-49EC-42b1-ACA6-5F09873A3D3B}");
                    if (clsidKey != null)
                    {
                        clsidKey.SetValue(null, "Message Center Plus");
                        // The "@file,-id" form refers to a string resource inside the resource DLL
                        // rather than literal text.
                        clsidKey.SetValue("InfoTip", "@" + resDllFilePath + ",-102");
                        clsidKey.SetValue("LocalizedString", "@" + resDllFilePath + ",-101");
                        clsidKey.SetValue("System.ApplicationName", "Evritra.MessageCenterPlus");
                        clsidKey.SetValue("System.ControlPanel.Category", "8");
                        // The resource suffix depends on the bitness of this process, not of the
                        // OS.
                        clsidKey.SetValue("System.Software.TasksFileUrl", resDllFilePath + (IntPtr.Size == 4 ? ",-200" : ",-201"));

                        RegistryKey subKey = clsidKey.CreateSubKey(@"DefaultIcon");
                        if (subKey != null)
                        {
                            subKey.SetValue(null, configFilePath + ",-32512");
                            subKey.Close();
                        }

                        subKey = clsidKey.CreateSubKey(@"Shell\Open\Command");
                        if (subKey != null)
                        {
                            subKey.SetValue(null, "\"" + configFilePath + "\" /page=viewall");
                            subKey.Close();
                        }

                        clsidKey.Close();
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Deletes a key with all its subkeys, skipping null arguments and ignoring any exception,
        /// such as the subkey not existing, so running /uninstall again does nothing further.
        /// </summary>
        private static void SafeDeleteSubKeyTree(RegistryKey key, string subkey)
        {
            if ((key != null) && (subkey != null))
            {
                try
                {
                    key.DeleteSubKeyTree(subkey);
                }
                catch (Exception)
                {
                    // Do nothing
                }
            }
        }

        private static void DeleteCPLRegKeys()
        {
            // Each tree is deleted independently, so a missing or locked key does not stop the
            // other deletions.
            SafeDeleteSubKeyTree(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\MessageCenterPlus.exe");
            SafeDeleteSubKeyTree(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\explorer\ControlPanel\Namespace\{7E63016C-49EC-42b1-ACA6-5F09873A3D3B}");
            SafeDeleteSubKeyTree(Registry.ClassesRoot, @"CLSID\{7E63016C-49EC-42b1-ACA6-5F09873A3D3B}");
        }
    }
}

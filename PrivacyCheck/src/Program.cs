using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.Principal;
using System.Globalization;
using System.IO;
using System.Management;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Evritra.TVT.Core.Logging;


namespace PrivacyCheck
{
    static class Program
    {
        private static bool exceptionMsgBoxes;
        private static bool debugLogging;
        private static bool ignoreQuietTime;
        /// <returns> 0 = don't interrupt the user. 1 = OK to interrupt the user </returns>
        [STAThread]
        private static int Main()
        {
            int interruptUser = 0;
            ArrayList restrictedAppList = new ArrayList();

            try
            {
                // The debug logging flag has to be read first, because it also sets
                // ignoreQuietTime before isPresentationMode reads it.
                debugLogging = LogDebugInformation();
                exceptionMsgBoxes = captureExceptionsWithMessageBoxes();

                // The user is interrupted only if standard input was read without error and the
                // checks pass. An empty input gives an empty list, so only presentation mode can
                // then block.
                if (readStdIn(restrictedAppList) && 
                    (restrictedAppList != null) &&
                    CanInterruptUser(restrictedAppList))
                {
                    interruptUser = 1;
                }
            }
            catch (System.Exception ex)
            {
                // On any unhandled failure, interruptUser stays 0, so the program errs toward not
                // disturbing the user.
                CLog.writeException("Exception occurred", "Main", ex);
                if (exceptionMsgBoxes) MessageBox.Show("Message: \n" + ex.Message + "\n\nStackTrace: \n" + ex.StackTrace);
            }

            return interruptUser;
        }

        /// <summary>
        /// Get the restricted application list from the standard input
        /// </summary>
        /// <param name="list"> Output Parameter, List of restricted Applications</param>
        /// <returns> a boolean to show it the ResrictedApplicationList was properly passed to the application </returns>
        private static bool readStdIn(ArrayList list)
        {
            bool readFromStdIn = false;
            Stream fp;
            TextReader reader;
            if (list == null) throw new System.ArgumentException("list", "the argument list is null");

            try
            {
                fp = Console.OpenStandardInput();
                if (fp != null)
                {
                    reader = new StreamReader(fp);
                    if (reader != null)
                    {
                        String line;
                        line = reader.ReadLine();
                        // Each line is stored upper-cased, as the process paths it is matched
                        // against are, with no trimming. Blank lines become empty entries, which
                        // never match a process path.
                        while (line != null)
                        {
                            list.Add(line.ToUpperInvariant());
                            line = reader.ReadLine();
                        }

                        // This is set only after reading reaches the end of the stream. An
                        // exception midway leaves it false even though some lines were already
                        // added to the list.
                        readFromStdIn = true;
                        reader.Dispose();
                    }
                }

            }
            catch (System.Exception ex)
            {
                readFromStdIn = false;
                CLog.writeException("Exception occurred", "readStdIn", ex);
                if (exceptionMsgBoxes) MessageBox.Show("Message: \n" + ex.Message + "\n\nStackTrace: \n" + ex.StackTrace);
            }
            return readFromStdIn;
        }

        /// <summary>
        /// Show winGMCP or not. MCP may not want to interrupt the user when 1) in Presentation mode   
        /// OR when  2) Some Applications in the restricted App List are running. 
        /// </summary>
        /// <param name="restrictedAppList"> Read from the standard input</param>
        /// <returns> True if Presentation mode is false and no restricted Apps are running. False Otherwise</returns>
        private static bool CanInterruptUser(ArrayList restrictedAppList)
        {
            // This starts as true, so an exception inside the check below leaves the user
            // interruptible.
            bool canInterruptUser = true;

            if (restrictedAppList == null) throw new System.ArgumentNullException("restrictedAppList", "the argument restrictedAppList is null");

            try
            {
                // Presentation mode is checked first. When it is on, the slower WMI process scan
                // is skipped because of && short-circuiting.
                canInterruptUser = (!isPresentationMode() && !isRestrictedAppRunning(restrictedAppList));
            }
            catch (System.Exception ex)
            {
                CLog.writeException("Exception occurred", "CanInterruptUser", ex);
                if (exceptionMsgBoxes) MessageBox.Show("Message: \n" + ex.Message + "\n\nStackTrace: \n" + ex.StackTrace);
            }
            
            if (debugLogging) CLog.writeInformation("CanInterruptUser is returning " + canInterruptUser.ToString(), "CanInterruptUser");
            return canInterruptUser;
        }

        /// <summary>
        /// Check whether the system is in Presentation mode 
        /// </summary>
        /// <returns> is Presentation Mode or not</returns>
        private static bool isPresentationMode()
        {
            bool isPresentationMode = false;
            int qns;
            string appliedSchemeName;
            RegistryKey pmKey = null;
            RegistryKey pmSchemeKey = null;

            try
            {
                try
                {
                    // The state is only used when the call returns 0. Otherwise isPresentationMode
                    // keeps its default of false, and the registry check below still runs.
                    if (NativeMethods.SHQueryUserNotificationState(out qns) == 0)
                    {
                        /* SHQueryUserNotificationState returns QUNS_ACCEPTS_NOTIFICATIONS when the system is in normal mode 
                         * If not in Normal Mode then we are in Presentation Mode
                         */ 
                        isPresentationMode = qns != NativeMethods.QUNS_ACCEPTS_NOTIFICATIONS;
                    }

                    // This runs even when the call above did not return 0, so qns is then whatever
                    // the out parameter held. Quiet time is cleared only when the test registry
                    // value IgnoreQuietTime is 1.
                    if (ignoreQuietTime && (qns == NativeMethods.QUNS_QUIET_TIME))
                    {
                        CLog.writeInformation("Ignoring Quiet time because of test registry setting", "isPresentationMode");
                        isPresentationMode = false;
                    }

                    if (debugLogging) CLog.writeInformation("Return Value from SHQueryUserNotificationState is " + qns.ToString(), "isPresentationMode");
                }
                catch (System.EntryPointNotFoundException entryEx)
                {
                    CLog.writeException("EntryPointNotFoundException occurred", "isPresentationMode", entryEx);
                    if (exceptionMsgBoxes) MessageBox.Show("Message: \n" + entryEx.Message + "\n\nStackTrace: \n" + entryEx.StackTrace);
                }

                // The registry scheme check runs only when the notification state did not already
                // report a busy mode. It can turn a normal state into presentation mode, but never
                // the reverse.
                if (!isPresentationMode)
                {
                    if (debugLogging) CLog.writeInformation("Notification state returned, can-show. Now checking Presentation Director settings", "isPresentationMode");
                    pmKey = Registry.CurrentUser.OpenSubKey("Software\\EVRITRA\\NPdirect\\Data\\Common", false);
                    // The first key is tried before the second, so when both exist the first one's
                    // applied scheme wins.
                    if (pmKey == null) pmKey = Registry.CurrentUser.OpenSubKey("Software\\IBM\\NPdirect\\Data\\Common",false);
                    if (pmKey != null)
                    {
                        appliedSchemeName = pmKey.GetValue("AppliedSchemeName") as string;

                        if (!String.IsNullOrEmpty(appliedSchemeName))
                        {
                            pmSchemeKey = pmKey.OpenSubKey("Presentation Schemes\\" + appliedSchemeName, false);
                            if (pmSchemeKey != null)
                            {
                                int disablePMTimers     = (int)pmSchemeKey.GetValue("DisablePMTimers", 0);
                                int disableScreenSaver  = (int)pmSchemeKey.GetValue("DisableScreenSaver", 0);

                                // Both values must be non-zero for the scheme to count as a
                                // presentation. A missing value defaults to 0, and a value that is
                                // not a DWORD makes the cast throw, which the outer catch logs
                                // while leaving isPresentationMode false.
                                isPresentationMode = (disablePMTimers != 0) && (disableScreenSaver != 0);

                                if (debugLogging) CLog.writeInformation("Presentation director return values = disablePMTimers: "
                                        + disablePMTimers.ToString() 
                                        + " disableScreenSaver: " + disableScreenSaver.ToString(),
                                        "isPresentationMode");
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                CLog.writeException("Exception occurred", "isPresentationMode", ex);
                if (exceptionMsgBoxes) MessageBox.Show("Message: \n" + ex.Message + "\n\nStackTrace: \n" + ex.StackTrace);
            }
            finally
            {
                // The subkey is closed before its parent key. Both are closed on every path,
                // including after an exception.
                if (pmSchemeKey != null)    pmSchemeKey.Close();
                if (pmKey != null)          pmKey.Close();
            }

            if (debugLogging) CLog.writeInformation("return value from isPresentationMode = " + isPresentationMode.ToString(), "isPresentationMode");
            return isPresentationMode;
        }

        /// <summary>
        /// Check is any restricted Application is running
        /// </summary>
        /// <param name="restrictedAppList"> List of Restricted Application read from the standard input</param>

        private static bool isRestrictedAppRunning(ArrayList restrictedAppList)
        {
            bool restrictedAppRunning = false;
            ArrayList AppProcesses = null;
            if (restrictedAppList == null) throw new System.ArgumentNullException("restrictedAppList", "the argument restrictedAppList is null");

            try
            {
                AppProcesses = getUserProcesses();

                // A null result means the process query failed as a whole. In that case no
                // application counts as running, and the user stays interruptible as far as this
                // check goes.
                if (AppProcesses != null)
                {
                    if (debugLogging) CLog.writeInformation("Got user process list", "isRestrictedAppRunning");

                    // A process whose MainModule cannot be read throws on its own entry. That
                    // entry is skipped without being logged, and the scan moves on to the next
                    // process.
                    foreach (Process tempProcess in AppProcesses)
                    {
                        try
                        {
                            // change the Return string to upperCase 
                            // This is to avoid issues if someone configures the restricted app filenames in the config file is uppercase V/s lowercase

                            if (debugLogging) CLog.writeInformation("Checking if: " + tempProcess.MainModule.FileName + " is in restricted app list", "isRestrictedAppRunning");

                            // Both sides are upper-cased full paths, so "C:\APPS\SHOW.EXE" and
                            // "c:\apps\show.exe" both match, while a path with trailing spaces never
                            // does.
                            if (restrictedAppList.Contains(Path.GetFullPath(tempProcess.MainModule.FileName).ToUpperInvariant()))
                            {
                               
                                if (debugLogging) CLog.writeInformation("Restricted Application " + Path.GetFullPath(tempProcess.MainModule.FileName).ToUpperInvariant() + " is running. MCP will not run", "isRestrictedAppRunning");
                                if (exceptionMsgBoxes) MessageBox.Show("Restricted Application " + Path.GetFullPath(tempProcess.MainModule.FileName).ToUpperInvariant() + " is running. MCP will not run");
                                restrictedAppRunning = true;
                                // The scan stops at the first match, so at most one restricted
                                // application is reported.
                                break;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            if (exceptionMsgBoxes) MessageBox.Show("Message: \n" + ex.Message + "\n\nStackTrace: \n" + ex.StackTrace);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                CLog.writeException("Exception occurred", "isRestrictedAppRunning", ex);
                if (exceptionMsgBoxes) MessageBox.Show("Message: \n" + ex.Message + "\n\nStackTrace: \n" + ex.StackTrace);
            }
            
            if (debugLogging) CLog.writeInformation("return value from isRestrictedAppRunning = " + restrictedAppRunning.ToString(), "isRestrictedAppRunning");
            return restrictedAppRunning;
        }

        /// <summary>
        /// Get the list of processes started by the user
        /// </summary>
        /// <returns>
        /// AppProcesses : List of processes started by the current USER
        /// </returns> 
        private static ArrayList getUserProcesses()
        {
            WindowsIdentity windowsIdentity = null;
            ArrayList userProcesses = null;
            Process[] allProcesses = Process.GetProcesses();
            

            try
            {
                windowsIdentity = WindowsIdentity.GetCurrent();
                userProcesses = new ArrayList();

                // check all the processes owned by the user
                ObjectQuery query = new ObjectQuery("Select * from Win32_Process");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
        
                // The search is run twice. The count from the first run is not used afterwards,
                // and only the second collection is enumerated.
                int count = searcher.Get().Count;
                ManagementObjectCollection WMI_Processes = searcher.Get();

               foreach (ManagementObject WMI_Process in WMI_Processes)
                {
                    // A failure for one process, such as one that has exited since the query,
                    // skips only that process.
                    try
                    {
                        string[] ownerSid = new string[1];
            
                        // GetOwnerSid writes the SID into the first slot of the argument array,
                        // which is why a one-element array is passed and then read back.
                        WMI_Process.InvokeMethod("GetOwnerSid", ownerSid);

                        // Owners are compared by SID string in upper case, so a process run under
                        // another account, or one whose owner cannot be read (ownerSid[0] stays null),
                        // is left out of the list.
                        if (ownerSid[0] != null && ownerSid[0].ToUpperInvariant() == windowsIdentity.User.Value.ToUpperInvariant())  // check this is the same user
                        {
                            // this line is executed only for processes that are owned by the current user because a processId cannot
                            // be found if the user does not own it so no exception expected here
                            userProcesses.Add(Process.GetProcessById(Convert.ToInt32(WMI_Process["ProcessId"], CultureInfo.InvariantCulture)));
                        }
                    }
                    catch (System.Exception ex)
                    {
                        CLog.writeException("Exception occurred", "getUserProcesses", ex);
                        if (exceptionMsgBoxes) MessageBox.Show("Message: \n" + ex.Message + "\n\nStackTrace: \n" + ex.StackTrace);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The query failed as a whole: no list, as the caller expects of a failed query.
                userProcesses = null;
                CLog.writeException("Exception occurred", "getUserProcesses", ex);
                if (exceptionMsgBoxes) MessageBox.Show("Message: \n" + ex.Message + "\n\nStackTrace: \n" + ex.StackTrace);
            }

            return userProcesses;
        }


        internal static class NativeMethods
        {
            /// <summary>
            /// These are the QUERY_USER_NOTIFICATION_STATE values from the shell API. Every other
            /// state counts as presentation mode.
            /// </summary>
            public const int QUNS_ACCEPTS_NOTIFICATIONS = 5;
            public const int QUNS_QUIET_TIME = 6;

            [DllImport("shell32.dll", CharSet = CharSet.Auto)]
            public static extern int SHQueryUserNotificationState(out int qns);
        }

        /// <summary>
        /// Check the registry IVO setting for LogDebugInformation. 
        /// </summary>
        /// <returns>True if set to 1, False otherwise</returns>
        private static bool LogDebugInformation()
        {
            bool LogDebugInformation = false;
            RegistryKey IVOKey = null;
            object LogDebugInformation_value = null;
            object ignoreQuietTimeValue = null;

            try
            {
                IVOKey = Registry.LocalMachine.OpenSubKey("Software\\Evritra\\Message Center Plus\\PrivacyCheck", false);
                if (IVOKey != null)
                {
                    LogDebugInformation_value = IVOKey.GetValue("LogDebugInformation", null);
                    // Only the exact value 1 enables the flag. A value that cannot be converted
                    // throws, the empty catch below swallows it, and both flags then keep their
                    // defaults.
                    if ((LogDebugInformation_value != null) && ((Convert.ToInt32(LogDebugInformation_value)) == 1))
                        LogDebugInformation = true;

                    // This is read in the same pass as the debug flag, so IgnoreQuietTime is
                    // applied only when the PrivacyCheck key opens.
                    ignoreQuietTimeValue = IVOKey.GetValue("IgnoreQuietTime", null);
                    if ((ignoreQuietTimeValue != null) && (1 == Convert.ToInt32(ignoreQuietTimeValue)))
                        ignoreQuietTime = true;
                    IVOKey.Close();
                }
            }
            catch (System.Exception) { };
            return LogDebugInformation;
        }


        /// <summary>
        /// Check the registry IVO setting for CatchExceptionWithMessageBoxes
        /// </summary>
        /// <returns>True if set to 1, false otherwise</returns>
        private static bool captureExceptionsWithMessageBoxes()
        {
            bool captureExceptionsWithMessageBoxes = false;
            RegistryKey IVOKey = null;
            object CatchExceptionsWithMsgBox_value = null;

            try
            {
                IVOKey = Registry.LocalMachine.OpenSubKey("Software\\Evritra\\Message Center Plus\\PrivacyCheck", false);
                if (IVOKey != null)
                {
                    CatchExceptionsWithMsgBox_value = IVOKey.GetValue("CatchExceptionsWithMsgBox", null);
                    // Only the exact value 1 turns on message boxes. A missing key or a value that
                    // cannot be converted leaves them off.
                    if ((CatchExceptionsWithMsgBox_value != null) && ((Convert.ToInt32(CatchExceptionsWithMsgBox_value)) == 1))
                        captureExceptionsWithMessageBoxes = true;
                    IVOKey.Close();
                }
            }
            catch (System.Exception) { };

            return captureExceptionsWithMessageBoxes;
        }
    }
}

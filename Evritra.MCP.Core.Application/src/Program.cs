using System; 
using System.Collections.Generic;
using System.Windows.Forms;
using Evritra.TVT.Core.Logging;
using Evritra.MCP.Core.Engine;
using Evritra.MCP.Core.Configuration;
using Evritra.MCP.Core.Message;
using System.Collections;
using System.Security.Principal;
using System.Diagnostics;
using Microsoft.Win32;
using System.IO;

namespace Evritra.MCP.Core.Application
{
	static class Program
	{
		// Expose static variables we use to access strings and images
        public static IndexedResourceStrings LocalStrings = new IndexedResourceStrings();
        public static IndexedResourceImages LocalImages = new IndexedResourceImages();

		/// <summary>
		/// The main entry point
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			try
			{
				Start(args);
			}
			catch // Eat it.
			{ /* NOP */ }
		}

        /// <summary>
        /// Prevents the invocation from being inlined.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void Start(string[] args)
		{
			try
			{
				// If another instance of MCP is running, exit immediately
				bool bDone = IsAppRunning() || IsGuest();
				if (!bDone)
				{
					// Create a message engine and sync up the message store
					CMessageEngine msgEngine = new CMessageEngine();
					msgEngine.Sync();

					COptionsData optionsData;
					try
					{
						// optionsData may stay null after a load failure; later code must cope
						// with that.
						optionsData = COptionsData.Create();
					}
					catch (Exception optionsLoadExcep)
					{
						optionsData = null;
						CLog.writeException("Exception reading settings file", "Program.Main", optionsLoadExcep);
					}

					// If we can't interrupt the user to post a message, exit immediately (without saving messages)
					bDone = !CanInterruptUser(optionsData);
					if (!bDone)
					{
						System.Windows.Forms.Application.EnableVisualStyles();
						System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

						// Find any messages that should be shown
						ArrayList msgsToShow = new ArrayList();
						ArrayList msgsToCheck;

						msgsToCheck = msgEngine.GetMessages(MessageTypes.RebootRequired);
						// Only exactly one reboot-required message gets priority; zero or several
						// fall through to the ordinary types.
						if (msgsToCheck != null && 1 == msgsToCheck.Count)
						{
							msgsToShow.AddRange(msgsToCheck);
                            Form1 frm = new Form1((CMessage)msgsToCheck[0], optionsData);
                            frm.ShowDialog();
						}
						else
						{
							// No special "reboot required" messages to show so look to see if there are
							// any other less urgent messages to show
							// Without settings the default, every message type, applies.
							MessageTypes selectedTypes = (null != optionsData) ? optionsData.SelectedMessageTypes : MessageTypes.AllMessages;
							msgsToCheck = msgEngine.GetMessages(selectedTypes & ~(MessageTypes.RebootRequired));
							if (msgsToCheck != null && msgsToCheck.Count > 0)
							{
								// Respect minimum time between messages preference
								if (CanShowMessageNow((CMessage)msgsToCheck[0], (null != optionsData) ? optionsData.MessageLastShown : null))
								{
									msgsToShow.Add(msgsToCheck[0]);
                                    Form1 frm = new Form1((CMessage)msgsToCheck[0], optionsData);
                                    frm.ShowDialog();
								}
							}
						}

						// Nothing was shown, so the store and the last-shown time are left
						// untouched.
						bDone = msgsToShow.Count <= 0;
						if (!bDone)
						{
                            // Log the messages
                            LogMessages(msgsToShow);

							// Clear out the messages
							msgEngine.SaveMessages(msgsToShow);

							// Record the lastShown date so we can cycle through all messages over time
							try
							{
								if (null != optionsData)
								{
                                    // Copy just the two fields this run changes before reloading,
                                    // so other settings saved meanwhile are preserved.
                                    DateTime? LastShown = optionsData.MessageLastShown;
                                    bool checkedDoNotShowAgain = optionsData.UserCheckedDoNotShowAgain;

                                    //we need to re-create the options data object and not write back any of the data
                                    //we read because there is potential for us to overwrite data set by 
                                    //message center config changes
                                    optionsData = COptionsData.Create();

                                    if (null != optionsData)
                                    {
                                        optionsData.MessageLastShown = LastShown;
                                        optionsData.UserCheckedDoNotShowAgain = checkedDoNotShowAgain;
                                        optionsData.Save();
                                    }

								}
							}
							catch (Exception optionsSaveExcep)
							{
								CLog.writeException("Exception writing settings file", "Program.Main", optionsSaveExcep);
							}
						}
					}
				}
			}
			catch (Exception exTopLevel)
			{
				CLog.writeException("Uncaught exception", "Program.Main", exTopLevel);
			}
		}

		public static void LaunchOptions()
		{
			try
			{
				// Get the data dir path
				string dataDir = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\Message Center Plus", "InstallDir", "") as string;
				if (!string.IsNullOrEmpty(dataDir))
				{
					// The Process handle is released right away; the settings tool keeps running
					// on its own.
					Process p = Process.Start(Path.Combine(dataDir, "MCPConfig.exe"), @"/page=basic");
					p.Close();
				}
			}
			catch (Exception exLaunch)
			{
				CLog.writeException("Exception launching MCPConfig.exe", "Program.LaunchOptions", exLaunch);
			}
		}
		
		/// <summary>
		/// Determines if another MCP process is alrady running
		/// </summary>
		/// <returns>True if another MCP process is alrady running</returns>
		private static bool IsAppRunning()
		{
			try
			{
				// Counts this process too, so more than one match means another instance exists.
				Process[] processInstances = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);

				if (processInstances.Length > 1)
					return true;
			}
			catch (Exception exProcessQuery)
			{
				CLog.writeException("Unable to query process information", "Checking for previous application instance", exProcessQuery);
			}

			return false;
		}

		/// <summary>
		/// Determines if the current user is a windows Guest
		/// </summary>
		/// <returns>True if the current user is a maybe Guest</returns>
		private static bool IsGuest()
		{
			try
			{
				WindowsPrincipal wp = new WindowsPrincipal(WindowsIdentity.GetCurrent());
				return wp.IsInRole(WindowsBuiltInRole.Guest);
			}
			catch (System.Security.SecurityException exSecurity)
			{
				CLog.writeException("Not permitted to obtain WindowsIdentify for current user", "Checking for Guest account", exSecurity);
			}
			catch (Exception exInfo)
			{
				CLog.writeException("Unexpected error obtaining WindowsIdentify for current user", "Checking for Guest account", exInfo);
			}

			// Reached only after an exception, so failure counts as guest.
			return true;
		}

		/// <summary>
		/// Determines if the minimum time between desktop messages has been met
		/// </summary>
		/// <param name="message">The message to show</param>
		/// <param name="lastMsgShownDate">When the last message was shown</param>
		/// <returns>True if it's time for another popup message; false otherwise</returns>
		private static bool CanShowMessageNow(CMessage message, DateTime? lastMsgShownDate)
		{
			// We abide by the user preference to limit the number of non-critical popup messages
			if (MessageTypes.Critical == message.Type) return true; // Critical messages are excluded from minimum time between messages test
			// With no record of a previous popup, the first message is always allowed.
			if (!lastMsgShownDate.HasValue) return true;

			// Example: last shown 2.5 days ago with a minimum of 3 gives 2.5 < 3, so the message
			// waits.
			double totalDays = (DateTime.Now - lastMsgShownDate.Value).TotalDays;
			if (totalDays >= CMessageCenterConfiguration.Data.MinDaysBetweenMessages) return true;

			return false;
		}

		/// <summary>
		/// Asks the privacy checker if it's okay to interrupt the user at this moment
		/// </summary>
		/// <param name="optionsData">COptionsData object with the Message Center Plus application
		/// settings</param>
		/// <returns>True if the privacy checker says it's okay to interrupt the
		/// user; false otherwise</returns>
		private static bool CanInterruptUser(COptionsData optionsData)
		{
			// Defaults to allowing interruption; only a checker that runs and exits with another
			// code blocks it.
			bool bRetVal = true;
			// Exit code 1 from the checker means interrupting is fine; any other code suppresses
			// the popup.
			const int okToInterruptExitCode = 1;

			const string subKeyPath = @"Software\Evritra\Message Center Plus";
			const string keyName = "InstallDir";
			object valObj = null;
			string checkerPath = "PrivacyCheck.exe";

			ArrayList restrictedAppList = null;

			StreamWriter sw = null;
			Process checkerProcess = null;
			RegistryKey subKey = null;
			
			try
			{
				// Open the key
				subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subKeyPath, false);
				// A missing key or InstallDir value, or a missing checker file, leaves the result
				// true.
				if (null != subKey)
				{
					// Read the value
					valObj = subKey.GetValue(keyName, null);
					if (null != valObj)
					{
						// Get the install dir path from the registry
						checkerPath = Path.Combine(valObj.ToString(), checkerPath);
						if (File.Exists(checkerPath))
						{
							// Prepare to exec the checker
							checkerProcess = new Process();
							checkerProcess.StartInfo.RedirectStandardInput = true;
							checkerProcess.StartInfo.ErrorDialog = false;
							
							// Redirecting standard input requires UseShellExecute to be false.
							checkerProcess.StartInfo.UseShellExecute = false;

							// Set the file name of the process to the path and filename of the checker
							checkerProcess.StartInfo.FileName = checkerPath;

							restrictedAppList = new ArrayList();

							// Launch it
							checkerProcess.Start();

							sw = checkerProcess.StandardInput;
							if (null != sw)
							{
								// Pass the list of apps we consider to be restricted
								if (null != optionsData && optionsData.LoadRestrictedAppList(restrictedAppList))
								{
									foreach (string restrictedApp in restrictedAppList)
									{
										sw.WriteLine(restrictedApp);
									}
								}

								// Close it
								sw.Close();

								// Wait for the process to exit
								checkerProcess.WaitForExit();

								// Examine the process exit code
								if (checkerProcess.ExitCode != okToInterruptExitCode)
								{
									bRetVal = false;
									CLog.writeInformation("Message Center Plus will NOT run. " + checkerPath + " returned true", "Checking for privacy conditions before running MCP");
								}
								else
								{
									CLog.writeInformation("Message Center Plus will run. " + checkerPath + " returned false", "Checking for privacy conditions before running MCP");
								}
							}
						}
					}
				}
				else
				{
					CLog.writeError("Unable to find registry key / value " + subKeyPath + @"\" + keyName, "Checking for Intall Dir registry key"); 
				}
			}
			catch (Exception exCheck)
			{
				// Any failure while running the checker leaves bRetVal as it was, usually true.
				CLog.writeException("Message = " + exCheck.Message, "Checking for previous application instance", exCheck, 0L, null, new StackTrace(exCheck)); 
			}
			finally
			{
				if (null != sw)
				{
					// Closing an already closed writer is harmless here.
					sw.Close();
					sw.Dispose();
				}

				if (null != subKey)
				{
					subKey.Close();
				}						

				if (null != checkerProcess)
				{
					checkerProcess.Dispose();
				}
			}

			return bRetVal; 
		}

		/// <summary>
		/// Logs all messages included in the passed ArrayList as long as the CMessage.Log property has a non-zero length
		/// </summary>
		/// <param name="messages">ArayList of messages to log</param>
		private static void LogMessages(ArrayList messages)
		{
			string strCat;

			// Throws InvalidCastException if the list holds anything other than CMessage.
			foreach (CMessage msg in messages)
			{
				// Messages whose Log is null or only whitespace are not logged.
				if (null != msg.Log && msg.Log.Trim().Length > 0)
				{
					strCat = @"Message logging";
					switch (msg.LogLevel)
					{
						case LogLevel.Warning:
							CLog.writeWarning(msg.Log, strCat);
							break;

						case LogLevel.Error:
							CLog.writeError(msg.Log, strCat); 
							break;

						case LogLevel.Critical:
							CLog.writeCritical(msg.Log, strCat);
							break;

						// Any other level, including Information, is logged as information.
						default:
							CLog.writeInformation(msg.Log, strCat);
							break;
					}
				}
			}
		}
	}
}

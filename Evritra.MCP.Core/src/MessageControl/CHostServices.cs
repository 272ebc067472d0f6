using System;
using System.Globalization;
using System.Drawing;
using System.IO;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security.Permissions;
using Evritra.TVT.Core.Logging;
using System.Management;

namespace Evritra.MCP.Core.MessageControl
{
	/// <summary>
	/// Exposes some services that the HTML document can use.
	/// These methods can be called from script by using the "window.external" object.
	/// </summary>
	[ComVisible(true)]
	public class CHostServices
	{
		/// <summary>
		/// Static, so the model is queried once and shared by every instance; while no row is found
		/// it stays null and is queried again on the next read.
		/// </summary>
		private static string m_MTM;
		private CMessageControl m_messageControl = null;

		public CHostServices(CMessageControl messageControl)
		{
			this.m_messageControl = messageControl;
		}

		/// <summary>
		/// Requests a resize for the message box
		/// </summary>
		public void ResizeContents(int width, int height)
		{
			if (this.m_messageControl != null)
				this.m_messageControl.ResizeContents(width, height);
		}

		/// <summary>
		/// Closes the current message
		/// </summary>
		public void RequestClose()
		{
			if (this.m_messageControl != null)
				this.m_messageControl.RequestClose();
		}

		/// <summary>
		/// Gets the active message's full path.
		/// </summary>
		public string MessagePath
		{
			get
			{
				string strResult = null;

				if (this.m_messageControl != null && this.m_messageControl.CurrentMessage != null)
					strResult = this.m_messageControl.CurrentMessage.MessagePath;

				return strResult;
			}
		}

		/// <summary>
		/// Reads a value from the Windows registry.
		/// </summary>
		/// <param name="strKey">A string containing the name of the key which value should be read.</param>
		/// <param name="strValue">A string containing the name of the value.</param>
		/// <returns>Returns a string with the value or null in case it didn't exist or an error occurred.</returns>
		public string RegistryGetValue(string strKey, string strValue)
		{
			object oValue = null;
			string strResult = null;

			try
			{
				// Get the key
				oValue = Registry.GetValue(strKey, strValue, null);
				
				// A missing key or value gives null here, so the result stays null; errors such as
				// an unknown root name are logged instead.
				if (oValue != null)
					strResult = Convert.ToString(oValue, CultureInfo.CurrentCulture);
			}
			catch (Exception e)
			{
				CLog.writeException("Error reading Windows registry", "CHostServices.RegistryGetValue", e);
			}

			return strResult;
		}

		/// <summary>
		/// Launches the specified application or document.
		/// </summary>
		/// <param name="verb">(for documents) Action taken on the filename, for example "print".</param>
		/// <param name="filename">String containing the application's file name or path, inside the current message's folder.</param>
		/// <param name="arguments">(for applications) Command line arguments.</param>
		/// <param name="workingDirectory">Working directory.</param>
		/// <param name="windowStyle">Specifies the window state to use when the process is started. Should be one of Normal, Hidden, Minimized or Maximized.</param>
		/// <param name="useShellExecute">Whether to use the operating system shell (should be true to work properly on some OSes).</param>
		/// <param name="errorDialog">Whether to display the launched application's error dialogs.</param>
		/// <param name="wait">If true waits for the process to finish, otherwise doesn't wait.</param>
		/// <returns>Returns the exit code when waiting, 0 when not waiting, or -1 if the launch failed.</returns>
		[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust")]
		public int Launch(string verb, string filename, string arguments, 
			string workingDirectory, string windowStyle, bool useShellExecute, bool errorDialog, bool wait)
		{
			ProcessStartInfo psi = new ProcessStartInfo();
			Process process = null;
			int nResult = -1;

			psi.Verb = verb;
			psi.FileName = filename;
			psi.Arguments = arguments;
			psi.WorkingDirectory = workingDirectory;
			psi.UseShellExecute = useShellExecute;
			psi.ErrorDialog = errorDialog;

			if (windowStyle != null)
			{
				// Matching ignores case; an unrecognised name falls back to Normal, and a null
				// name leaves the ProcessStartInfo default.
				switch (windowStyle.ToUpperInvariant())
				{
					case "HIDDEN":
						psi.WindowStyle = ProcessWindowStyle.Hidden;
						break;
					case "MAXIMIZED":
						psi.WindowStyle = ProcessWindowStyle.Maximized;
						break;
					case "MINIMIZED":
						psi.WindowStyle = ProcessWindowStyle.Minimized;
						break;
					default:
						psi.WindowStyle = ProcessWindowStyle.Normal;
						break;
				}
			}

			// A null MessagePath, a refused path or a failed start all end in the catch, so the
			// result stays -1.
			try
			{
				// A page may only start what its own message folder holds.
				string folder = Path.GetFullPath(this.MessagePath.Replace('\\', Path.DirectorySeparatorChar)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
				psi.FileName = Path.GetFullPath(Path.Combine(folder, filename.Replace('\\', Path.DirectorySeparatorChar)));
				// The folder ends with a separator so a sibling such as "C:\m\ab\" cannot pass as
				// inside "C:\m\a\"; likewise "..\b\x.exe" from "C:\m\a\" resolves to
				// "C:\m\b\x.exe" and is refused.
				if (!psi.FileName.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
				{
					throw new UnauthorizedAccessException("The file " + filename + " is outside the message folder");
				}

				process = System.Diagnostics.Process.Start(psi);

				if (wait == true)
				{
					// Process.Start returns null when no new process is started, for example when
					// the shell hands a document to a running application; waiting then leaves the
					// result at -1.
					if (process != null) 
					{
						process.WaitForExit();
						nResult = process.ExitCode;
					}
				}
				else
					nResult = 0;
			}
			catch(Exception e)
			{
				CLog.writeException("Error launching program", "CHostServices.Launch", e);
			}
			finally
			{
				// Runs after waiting or not, releasing only this handle; the started process keeps
				// running.
				if (process != null) 
				{
					process.Close();
					process.Dispose();
				}
			}

			return nResult;
		}


		public string MTM
		{
			get
			{
				if (m_MTM == null)
				{
					ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "select * from Win32_ComputerSystem");
					foreach (ManagementObject computerSystem in searcher.Get())
					{
						if (computerSystem != null)
						{
							m_MTM = computerSystem["Model"].ToString();
							break;
						}
					}
					searcher.Dispose();
				}
				return m_MTM;
			}
		}

		public Font Font
		{
			get
			{
				if (this.m_messageControl != null)
				{
					return this.m_messageControl.Font;
				}
				return null;
			}
		}
	}
}

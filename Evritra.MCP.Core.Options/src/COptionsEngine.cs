/*
 * Hosts the options dialog as a single-instance Windows Forms application on the Visual Basic
 * application framework. When the framework asks for the main form, it loads the options data and
 * builds a navigation form with three pages. It then applies command-line switches for the
 * starting page and topmost behaviour, and sets the form as MainForm. The form's Save event runs
 * SaveSettings, which cancels the event when the data cannot be written. Read and write failures
 * show a Retry/Cancel box and loop until the operation succeeds or the user cancels.
 */
using Microsoft.VisualBasic.ApplicationServices;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Drawing;
using Evritra.TVT.Core.Logging;
using Evritra.MCP.Core.NavForm;
using Evritra.MCP.Core.Configuration;

namespace Evritra.MCP.Core.Options
{
	internal class COptionsEngine : WindowsFormsApplicationBase, IDisposable
	{
		private NavigationForm m_optionsForm;
		public COptionsEngine()
		{
			// With single-instance mode on, a second launch goes to OnStartupNextInstance in the
			// running process.
			this.IsSingleInstance = true;
			this.EnableVisualStyles = true;
			this.SaveMySettingsOnExit = true;
		}
		protected override bool OnInitialize(ReadOnlyCollection<string> commandLineArgs)
		{
			return base.OnInitialize(commandLineArgs);
		}
		protected override void OnCreateMainForm()
		{
			try
			{

				// setup the navigation form object
				m_optionsForm = new NavigationForm();
				m_optionsForm.Data = LoadOptionsData();
				m_optionsForm.AlwaysSave = true; // delegate responsibility to save to data objects
				m_optionsForm.Text = CProgram.LocalStrings["IDS_OPTIONS_TITLE"];
				m_optionsForm.OK.Text = CProgram.LocalStrings["IDS_OK"];
				m_optionsForm.Cancel.Text = CProgram.LocalStrings["IDS_CANCEL"];
				m_optionsForm.NavBackgroundImage = ImageResources.NavBkgnd;
				m_optionsForm.NavBackColor = Color.FromArgb(0x16, 0x92, 0xCD);
				m_optionsForm.NavForeColor = Color.White;
				m_optionsForm.BulletImage = ImageResources.Bullet;
				m_optionsForm.AddPage(CProgram.LocalStrings["IDS_VIEW_ALL_MSGS"], typeof(CMessagesContent));
				m_optionsForm.AddPage(CProgram.LocalStrings["IDS_CHOOSE_MSG_TYPES"], typeof(CMessageTypeOptionsContent));
				m_optionsForm.AddPage(CProgram.LocalStrings["IDS_CHANGE_PRIVACY_SETTINGS"], typeof(CPrivacyOptionsContent));
				m_optionsForm.Save += new EventHandler<CancelEventArgs>(Form_OnSave);
				// Runs after the pages are added, because it picks the starting page by index
				// through SelectItem.
				ProcessCmdLine();
				MainForm = m_optionsForm;
			}
			catch ( Exception exc )
			{
				CLog.writeException("Exception creating main form", "COptionsEngine.OnCreateMainForm", exc, 0L, null, null);
			}
			base.OnCreateMainForm();
		}
		void Form_OnShown(object sender, EventArgs e)
		{
			if (m_optionsForm != null)
			{
				m_optionsForm.TopMost = false;
			}
		}
		void Form_OnSave(object sender, CancelEventArgs e)
		{
			// Cancelling tells the form the save failed, either because Save returned false or
			// because the user cancelled the write error box.
			e.Cancel = !SaveSettings();
		}
		protected override void OnShutdown()
		{
			base.OnShutdown();
		}
		protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
		{
			eventArgs.BringToForeground = true;
			base.OnStartupNextInstance(eventArgs);
		}
		protected override bool OnUnhandledException(Microsoft.VisualBasic.ApplicationServices.UnhandledExceptionEventArgs e)
		{
			CLog.writeError("Unhandled Exception Caught " + e.Exception.Message, "COptionsEngine:protected override bool OnUnhandledException(Microsoft.VisualBasic.ApplicationServices.UnhandledExceptionEventArgs e)", 0L, null, null);
			return base.OnUnhandledException(e);
		}
		COptionsData LoadOptionsData()
		{
			COptionsData data = null;
			DialogResult result;

			do // lool started that will break when ok/read OR cancel/notry are choosen
			{
				// Reset to OK on each pass, so a successful Create ends the loop and only a Retry
				// click repeats it.
				result = DialogResult.OK;

				try
				{
					data = COptionsData.Create();
				}
				catch ( Exception exc )
				{
					result = MessageBox.Show(CProgram.LocalStrings["IDS_FILE_READ_ERROR"] + "\n\n" + exc.Message, CProgram.LocalStrings["IDS_OPTIONS_TITLE"], MessageBoxButtons.RetryCancel, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? (MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading) : 0);
				}
			}
			while (DialogResult.Retry == result);
			// Null when the user cancels after a read error; SaveSettings then skips saving
			// because its as-cast also yields null.
			return data;
		}
		void ProcessCmdLine()
		{
			// Defaults to the first page; if several /PAGE switches are given, the last one wins.
			// Matching ignores case, and unknown arguments, including the program path in argv[0],
			// are skipped.
			int iSelection = 0;
			string[] argv = Environment.GetCommandLineArgs();
			foreach ( string sParam in argv )
			{
				switch ( sParam.ToUpperInvariant() )
				{
					case "/PAGE=VIEWALL":
						iSelection = 0;
						break;
					case "/PAGE=BASIC":
						iSelection = 1;
						break;
					case "/PAGE=ADVANCED":
						iSelection = 2;
						break;
					// Topmost lasts only until the form is first shown, when Form_OnShown clears
					// it so the window can later fall behind others.
					case "/FORCETOTOP":
						if (m_optionsForm != null)
						{
							m_optionsForm.TopMost = true;
							m_optionsForm.Shown += new EventHandler(Form_OnShown);
						}
						break;
				}
			}
			if (m_optionsForm != null)
			{
				m_optionsForm.SelectItem(iSelection);
			}
		}
		bool SaveSettings()
		{
			DialogResult result;
			// Stays false when there is no form, the data is not COptionsData, or the user cancels
			// after a write error.
			bool fSuccess = false;

			if (m_optionsForm != null)
			{
				COptionsData data = m_optionsForm.Data as COptionsData;
				if (data != null)
				{
					do // lool started that will break when ok/read OR cancel/notry are choosen
					{
						result = DialogResult.OK;

						try
						{
							fSuccess = data.Save();
						}
						catch (Exception exc)
						{
							result = MessageBox.Show(CProgram.LocalStrings["IDS_FILE_WRITE_ERROR"] + "\n\n" + exc.Message, CProgram.LocalStrings["IDS_OPTIONS_TITLE"], MessageBoxButtons.RetryCancel, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? (MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading) : 0);
						}
					}
					while (DialogResult.Retry == result);
				}
			}
			return fSuccess;
		}


		#region IDisposable Implementation

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Nulling the field makes a repeated Dispose call do nothing and lets the
				// handlers' null checks treat the form as gone.
				if (m_optionsForm != null)
				{
					m_optionsForm.Dispose();
					m_optionsForm = null;
				}
			}
		}
		#endregion // IDisposable Implementation
	}
}

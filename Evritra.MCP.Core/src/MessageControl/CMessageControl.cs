using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Evritra.TVT.Core.Logging;
using Evritra.MCP.Core.Message;

namespace Evritra.MCP.Core.MessageControl
{
	/// <summary>
	/// Shows the page of the current message in a web browser, with a CHostServices object as the
	/// page's window.external.
	/// </summary>
	public class CMessageControl : UserControl
	{
		/// <summary>
		/// The page every message folder holds.
		/// </summary>
		public static readonly string MessagePage = "index.html";

		private WebBrowser m_webBrowser;
		private CMessage m_currentMessage;

		/// <summary>
		/// Raised when the page asks for a new size of its contents.
		/// </summary>
		public event ContentsResizedEventHandler ContentsResized;

		/// <summary>
		/// Raised when the page asks to close the message.
		/// </summary>
		public event EventHandler CloseRequested;

		public CMessageControl()
		{
			m_webBrowser = new WebBrowser();
			m_webBrowser.Dock = DockStyle.Fill;
			m_webBrowser.AllowWebBrowserDrop = false;
			m_webBrowser.IsWebBrowserContextMenuEnabled = false;
			m_webBrowser.ScriptErrorsSuppressed = true;
			m_webBrowser.ObjectForScripting = new CHostServices(this);
			this.Controls.Add(m_webBrowser);
		}

		/// <summary>
		/// Gets or sets the message shown; setting it navigates to the message's page.
		/// </summary>
		public CMessage CurrentMessage
		{
			get
			{
				return m_currentMessage;
			}
			set
			{
				m_currentMessage = value;

				try
				{
					if (m_currentMessage != null && !string.IsNullOrEmpty(m_currentMessage.MessagePath))
					{
						m_webBrowser.Navigate(new Uri(Path.Combine(m_currentMessage.MessagePath, MessagePage)));
					}
				}
				catch (Exception e)
				{
					CLog.writeException("Exception showing message", "CMessageControl.CurrentMessage", e);
				}
			}
		}

		public void ResizeContents(int width, int height)
		{
			if (ContentsResized != null)
			{
				ContentsResized(this, new ContentsResizedEventArgs(new Rectangle(0, 0, width, height)));
			}
		}

		public void RequestClose()
		{
			if (CloseRequested != null)
			{
				CloseRequested(this, EventArgs.Empty);
			}
		}
	}
}

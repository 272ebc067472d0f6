/*
 * Loads messages on a background worker and then lets the user step through them one at a time
 * with back and forward buttons. The query covers all message types except DesktopMessage and
 * ViewAllMessage, and uses SearchOptions.Alive. While it runs, a marquee progress bar is shown. On
 * completion the bar is removed, and either the message panel opens on the first message or the
 * no-messages subtitle appears. Page moves the shared index and calls EnablePageButtons, whose
 * Enabled changes fire handlers that swap the button images. Colour handling follows a static
 * SystemEvents subscription, which Dispose removes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.ComponentModel;//needed for the designer to work
using System.Threading;
using System.Windows.Forms;
using System.Globalization;
using System.Security.Permissions;
using Evritra.MCP;
using Evritra.MCP.Core;
using Evritra.MCP.Core.NavForm;
using Evritra.MCP.Core.Message;
using Evritra.MCP.Core.MessageControl;
using Evritra.MCP.Core.Engine;
using Microsoft.Win32;

namespace Evritra.MCP.Core.Options
{
	public class CMessagesContent : NavigationPage
	{
		/// <summary>
		/// Index into m_messages of the shown message; -1 means none is shown yet, so the first
		/// Page(1) lands on 0.
		/// </summary>
		private int m_iCurMsg = -1;

		public CMessagesContent()
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			m_title.Text = CProgram.LocalStrings["IDS_VIEW_ALL_MSGS"];
			m_subTitle.Text = CProgram.LocalStrings["IDS_NO_MSGS"];
			// Both stay hidden until the worker completes, which then reveals exactly one of them.
			m_subTitle.Visible = m_msgsTableLayoutPanel.Visible = false;

			m_toolTip.SetToolTip(m_backButton, CProgram.LocalStrings["IDS_BACK"]);
			m_toolTip.SetToolTip(m_forwardButton, CProgram.LocalStrings["IDS_FORWARD"]);

			m_backButton.AccessibleName = m_backButton.AccessibleDescription =
				CProgram.LocalStrings["IDS_BACK"];
			m_forwardButton.AccessibleName = m_forwardButton.AccessibleDescription =
				CProgram.LocalStrings["IDS_FORWARD"];

			// The bitmaps must be set before the buttons are disabled below, because that change
			// raises the EnabledChanged handlers, which read these fields.
			m_imgBackNormal = ImageResources.BackNormal;
			m_imgBackHot = ImageResources.BackHot;
			m_imgBackDisabled = ImageResources.BackDisabled;
			m_imgForwardNormal = ImageResources.ForwardNormal;
			m_imgForwardHot = ImageResources.ForwardHot;
			m_imgForwardDisabled = ImageResources.ForwardDisabled;

			// Buttons start enabled, so this raises EnabledChanged and puts the disabled images in
			// place.
			m_backButton.Enabled = m_forwardButton.Enabled = false;

			SystemEvents.UserPreferenceChanged += new
				UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);

			// Applies the current colours once, since the subscription above only reacts to later
			// changes.
			ProcessSystemColorsChanged();
		}

		[PermissionSet(SecurityAction.LinkDemand, Name="FullTrust")]
		private void Page(int direction)
		{
			if (m_messages != null && m_messages.Count > 0 && m_messageControl != null)
			{
				// Clamps the new index to the list, e.g. with 3 messages at index 2, a forward
				// step gives min(2, max(0, 3)) = 2, so nothing changes.
				int newMessage = Math.Min(m_messages.Count - 1, Math.Max(0, m_iCurMsg + direction));
				if (newMessage != m_iCurMsg)
				{
					m_iCurMsg = newMessage;
					m_messageControl.CurrentMessage = (CMessage) m_messages[m_iCurMsg];
					// Shows a one-based position, e.g. index 0 of 3 messages is formatted with 1
					// and 3.
					m_curMessageLabel.Text = String.Format(CultureInfo.CurrentCulture,
						CProgram.LocalStrings["IDS_N_OF_N"], m_iCurMsg + 1, m_messages.Count);
					EnablePageButtons();
				}
			}
		}

		private void EnablePageButtons()
		{
			// check before to change the focus
			if (m_backButton.Focused && m_iCurMsg == 0)
			{
				m_forwardButton.Enabled = true;
				m_forwardButton.Focus();
			}
			else if (m_forwardButton.Focused && m_messages.Count - 1 == m_iCurMsg)
			{
				m_backButton.Enabled = true;
				m_backButton.Focus();
			}

			m_backButton.Enabled = m_iCurMsg == 0 ? false : true;
			m_forwardButton.Enabled = m_iCurMsg == (m_messages.Count - 1) ? false : true;
		}

		private void ProcessSystemColorsChanged()
		{
			m_toolTip.ForeColor = SystemColors.InfoText;
			m_toolTip.BackColor = SystemColors.Info;

			// In high contrast the foreground Image repeats the background image.
			if (SystemInformation.HighContrast)
			{
				// used only during high contrast
				m_backButton.Image = m_backButton.BackgroundImage;
				m_forwardButton.Image = m_forwardButton.BackgroundImage;
			}
			else
			{
				// set to null so that the shell calculates the image placement
				m_backButton.Image = m_forwardButton.Image = null;
			}

			m_title.ForeColor = SystemInformation.HighContrast ?
				SystemColors.WindowText : NavigationPage.TitleColor;
		}

		#region Event Handlers
		private void forwardButton_Click(object sender, System.EventArgs e)
		{
			Page(1);
		}

		private void backButton_Click(object sender, System.EventArgs e)
		{
			Page(-1);
		}

		private void backButton_MouseEnter(object sender, System.EventArgs e)
		{
			// Hover images are only swapped while enabled, so a disabled button keeps its disabled
			// image.
			if (m_backButton.Enabled)
			{
				m_backButton.BackgroundImage = m_imgBackHot;
			}
		}

		private void backButton_MouseLeave(object sender, System.EventArgs e)
		{
			if (m_backButton.Enabled)
			{
				m_backButton.BackgroundImage = m_imgBackNormal;
			}
		}

		private void forwardButton_MouseEnter(object sender, System.EventArgs e)
		{
			if (m_forwardButton.Enabled)
			{
				m_forwardButton.BackgroundImage = m_imgForwardHot;
			}
		}

		private void forwardButton_MouseLeave(object sender, System.EventArgs e)
		{
			if (m_forwardButton.Enabled)
			{
				m_forwardButton.BackgroundImage = m_imgForwardNormal;
			}
		}

		private void backButton_EnabledChanged(object sender, EventArgs e)
		{
			if (m_backButton.Enabled)
			{
				m_backButton.BackgroundImage = m_imgBackNormal;
			}
			else
			{
				m_backButton.BackgroundImage = m_imgBackDisabled;
			}

			// must update the image field too, or else this will stay at runtime
			m_backButton.Image = SystemInformation.HighContrast ?
				m_backButton.BackgroundImage : null;
		}

		private void forwardButton_EnabledChanged(object sender, EventArgs e)
		{
			if (m_forwardButton.Enabled)
			{
				m_forwardButton.BackgroundImage = m_imgForwardNormal;
			}
			else
			{
				m_forwardButton.BackgroundImage = m_imgForwardDisabled;
			}

			// must update the image field too, or else this will stay at runtime
			m_forwardButton.Image = SystemInformation.HighContrast ?
				m_forwardButton.BackgroundImage : null;
		}

		private void LoadMessagesWorker_DoWork(object sender, DoWorkEventArgs args)
		{
			// Waits one second on the worker thread before querying; the UI thread is not blocked.
			Thread.Sleep(1000);
            // Writes m_messages from the worker thread; it is read only after RunWorkerCompleted.
            m_messages = new CMessageEngine().GetMessages((MessageTypes.AllMessageTypes & ~MessageTypes.DesktopMessage
				& ~MessageTypes.ViewAllMessage), SearchOptions.Alive);

		}

		private void LoadMessagesWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
		{
			// The worker is single use; it is disposed and cleared here after its only run.
			m_loadMessagesWorker.Dispose();
			m_loadMessagesWorker = null;

			m_flowLayoutPanel.Controls.Remove(m_progressBar);
			m_progressBar = null;

			if (m_messages != null && m_messages.Count > 0)
			{
				m_msgsTableLayoutPanel.Visible = true;
				// Moves the index from -1 to 0, showing the first message and setting the buttons.
				Page(1);
			}
			else
			{
				m_subTitle.Visible = true;
			}
		}

		private void CMessagesContent_Load(object sender, EventArgs args)
		{
			// font for title is 1.5 times the original size
			m_title.Font = new Font(m_title.Font.FontFamily, m_title.Font.Size * 1.5F, m_title.Font.Style,
				m_title.Font.Unit, m_title.Font.GdiCharSet, m_title.Font.GdiVerticalFont);

			// Handlers are attached here, after the worker is created in InitializeComponent and
			// just before it starts.
			m_loadMessagesWorker.DoWork +=
				new DoWorkEventHandler(LoadMessagesWorker_DoWork);
			m_loadMessagesWorker.RunWorkerCompleted +=
				new RunWorkerCompletedEventHandler(LoadMessagesWorker_RunWorkerCompleted);
			m_loadMessagesWorker.RunWorkerAsync();
		}

		private void MessageControl_OnContentsResized(object sender, System.Windows.Forms.ContentsResizedEventArgs args)
		{
			// Sizes the control to its content plus 2 pixels, e.g. content 100 high gives a
			// control 102 high.
			m_messageControl.Height = args.NewRectangle.Height + 2;
		}

		public void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs args)
		{
			ProcessSystemColorsChanged();
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The static event holds a delegate to this instance, so it is removed when disposing.
			if( disposing )
			{
				// this is static, and could be finalized at any time, so remove the delegate
				Microsoft.Win32.SystemEvents.UserPreferenceChanged -=
					new Microsoft.Win32.UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);

				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label m_curMessageLabel;
		private System.Windows.Forms.ToolTip m_toolTip;
		private System.Windows.Forms.Button m_backButton;
		private System.Windows.Forms.Button m_forwardButton;
        private Evritra.MCP.Core.MessageControl.CMessageControl m_messageControl;
		private System.Windows.Forms.Label m_subTitle;
		private System.Windows.Forms.Label m_title;
		private System.Windows.Forms.FlowLayoutPanel m_flowLayoutPanel;
		private System.Windows.Forms.TableLayoutPanel m_navTableLayoutPanel;
		private System.Windows.Forms.TableLayoutPanel m_msgsTableLayoutPanel;
		private System.ComponentModel.BackgroundWorker m_loadMessagesWorker;
		private System.Windows.Forms.ProgressBar m_progressBar;

		/// <summary>
		/// Filled by the worker; stays null until the load completes.
		/// </summary>
		private ArrayList m_messages;
		private Bitmap m_imgBackNormal;
		private Bitmap m_imgBackHot;
		private Bitmap m_imgBackDisabled;
		private Bitmap m_imgForwardNormal;
		private Bitmap m_imgForwardHot;
		private Bitmap m_imgForwardDisabled;

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			m_curMessageLabel = new System.Windows.Forms.Label();
			m_toolTip = new System.Windows.Forms.ToolTip(components);
			m_backButton = new System.Windows.Forms.Button();
			m_forwardButton = new System.Windows.Forms.Button();
			m_subTitle = new System.Windows.Forms.Label();
			m_title = new System.Windows.Forms.Label();
			m_flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
			m_progressBar = new System.Windows.Forms.ProgressBar();
			m_msgsTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			m_navTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			m_messageControl = new Evritra.MCP.Core.MessageControl.CMessageControl();
			m_loadMessagesWorker = new System.ComponentModel.BackgroundWorker();
			m_flowLayoutPanel.SuspendLayout();
			m_msgsTableLayoutPanel.SuspendLayout();
			m_navTableLayoutPanel.SuspendLayout();
			SuspendLayout();

			//
			// m_curMessageLabel
			//
			m_curMessageLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
			m_curMessageLabel.AutoSize = true;
			m_curMessageLabel.Location = new System.Drawing.Point(27, 5);
			m_curMessageLabel.Name = "m_curMessageLabel";
			m_curMessageLabel.Padding = new System.Windows.Forms.Padding(7, 0, 7, 0);
			m_curMessageLabel.Size = new System.Drawing.Size(87, 13);
			m_curMessageLabel.TabIndex = 13;
			m_curMessageLabel.Text = "IDS_N_OF_N";
			m_curMessageLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			//
			// m_backButton
			//
			m_backButton.Anchor = System.Windows.Forms.AnchorStyles.None;
			m_backButton.BackColor = System.Drawing.SystemColors.ButtonFace;
			m_backButton.Cursor = System.Windows.Forms.Cursors.Hand;
			m_backButton.FlatAppearance.BorderSize = 0;
			m_backButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			m_backButton.Location = new System.Drawing.Point(0, 0);
			m_backButton.Margin = new System.Windows.Forms.Padding(0);
			m_backButton.Name = "m_backButton";
			m_backButton.Size = new System.Drawing.Size(24, 24);
			m_backButton.TabIndex = 11;
			m_backButton.UseVisualStyleBackColor = false;
			m_backButton.MouseLeave += new System.EventHandler(backButton_MouseLeave);
			m_backButton.Click += new System.EventHandler(backButton_Click);
			m_backButton.EnabledChanged +=
				new System.EventHandler(backButton_EnabledChanged);
			m_backButton.MouseEnter += new System.EventHandler(backButton_MouseEnter);
			//
			// m_forwardButton
			//
			m_forwardButton.Anchor = System.Windows.Forms.AnchorStyles.None;
			m_forwardButton.BackColor = System.Drawing.SystemColors.ButtonFace;
			m_forwardButton.Cursor = System.Windows.Forms.Cursors.Hand;
			m_forwardButton.FlatAppearance.BorderSize = 0;
			m_forwardButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			m_forwardButton.Location = new System.Drawing.Point(117, 0);
			m_forwardButton.Margin = new System.Windows.Forms.Padding(0);
			m_forwardButton.Name = "m_forwardButton";
			m_forwardButton.Size = new System.Drawing.Size(24, 24);
			m_forwardButton.TabIndex = 12;
			m_forwardButton.UseVisualStyleBackColor = false;
			m_forwardButton.MouseLeave +=
				new System.EventHandler(forwardButton_MouseLeave);
			m_forwardButton.Click += new System.EventHandler(forwardButton_Click);
			m_forwardButton.EnabledChanged +=
				new System.EventHandler(forwardButton_EnabledChanged);
			m_forwardButton.MouseEnter +=
				new System.EventHandler(forwardButton_MouseEnter);

			//
			// m_subTitle
			//
			m_subTitle.AutoSize = true;
			m_subTitle.Location = new System.Drawing.Point(0, 27);
			m_subTitle.Margin = new System.Windows.Forms.Padding(0, 0, 0, 28);
			m_subTitle.Name = "m_subTitle";
			m_subTitle.Size = new System.Drawing.Size(84, 13);
			m_subTitle.TabIndex = 9;
			m_subTitle.Text = "IDS_NO_MSGS";
			//
			// m_title
			//
			m_title.AutoSize = true;
			m_title.Location = new System.Drawing.Point(0, 0);
			m_title.Margin = new System.Windows.Forms.Padding(0, 0, 0, 14);
			m_title.Name = "m_title";
			m_title.RightToLeft = System.Windows.Forms.RightToLeft.No;
			m_title.Size = new System.Drawing.Size(121, 13);
			m_title.TabIndex = 8;
			m_title.Text = "IDS_VIEW_ALL_MSGS";
			//
			// m_flowLayoutPanel
			//
			m_flowLayoutPanel.AutoSize = true;
			m_flowLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			m_flowLayoutPanel.Controls.Add(m_title);
			m_flowLayoutPanel.Controls.Add(m_subTitle);
			m_flowLayoutPanel.Controls.Add(m_progressBar);
			m_flowLayoutPanel.Controls.Add(m_msgsTableLayoutPanel);
			m_flowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			m_flowLayoutPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
			m_flowLayoutPanel.Location = new System.Drawing.Point(35, 35);
			m_flowLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
			m_flowLayoutPanel.Name = "m_flowLayoutPanel";
			m_flowLayoutPanel.Size = new System.Drawing.Size(380, 361);
			m_flowLayoutPanel.TabIndex = 15;
			m_flowLayoutPanel.WrapContents = false;
			//
			// m_progressBar
			//
			m_progressBar.Location = new System.Drawing.Point(0, 68);
			m_progressBar.Margin = new System.Windows.Forms.Padding(0);
			m_progressBar.MarqueeAnimationSpeed = 25;
			m_progressBar.Name = "m_progressBar";
			m_progressBar.Size = new System.Drawing.Size(380, 15);
			m_progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			m_progressBar.TabIndex = 18;
			//
			// m_msgsTableLayoutPanel
			//
			m_msgsTableLayoutPanel.AutoSize = true;
			m_msgsTableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			m_msgsTableLayoutPanel.ColumnCount = 1;
			m_msgsTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			m_msgsTableLayoutPanel.Controls.Add(m_navTableLayoutPanel, 0, 1);
			m_msgsTableLayoutPanel.Controls.Add(m_messageControl, 0, 0);
			m_msgsTableLayoutPanel.Location = new System.Drawing.Point(0, 83);
			m_msgsTableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
			m_msgsTableLayoutPanel.Name = "m_msgsTableLayoutPanel";
			m_msgsTableLayoutPanel.RowCount = 2;
			m_msgsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			m_msgsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			m_msgsTableLayoutPanel.Size = new System.Drawing.Size(380, 278);
			m_msgsTableLayoutPanel.TabIndex = 17;
			//
			// m_navTableLayoutPanel
			//
			m_navTableLayoutPanel.Anchor = System.Windows.Forms.AnchorStyles.None;
			m_navTableLayoutPanel.AutoSize = true;
			m_navTableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			m_navTableLayoutPanel.ColumnCount = 3;
			m_navTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			m_navTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			m_navTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			m_navTableLayoutPanel.Controls.Add(m_backButton, 0, 0);
			m_navTableLayoutPanel.Controls.Add(m_forwardButton, 2, 0);
			m_navTableLayoutPanel.Controls.Add(m_curMessageLabel, 1, 0);
			m_navTableLayoutPanel.Location = new System.Drawing.Point(119, 247);
			m_navTableLayoutPanel.Margin = new System.Windows.Forms.Padding(7);
			m_navTableLayoutPanel.Name = "m_navTableLayoutPanel";
			m_navTableLayoutPanel.RowCount = 1;
			m_navTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			m_navTableLayoutPanel.Size = new System.Drawing.Size(141, 24);
			m_navTableLayoutPanel.TabIndex = 16;
			//
			// m_messageControl
			//
			m_messageControl.Anchor = System.Windows.Forms.AnchorStyles.None;
			m_messageControl.BackColor = System.Drawing.SystemColors.Window;
			m_messageControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			m_messageControl.CurrentMessage = null;
			m_messageControl.Location = new System.Drawing.Point(0, 0);
			m_messageControl.Margin = new System.Windows.Forms.Padding(0);
			m_messageControl.MinimumSize = new System.Drawing.Size(380, 240);
			m_messageControl.Name = "m_messageControl";
			m_messageControl.Size = new System.Drawing.Size(380, 240);
			m_messageControl.TabIndex = 10;
			m_messageControl.ContentsResized +=
				new System.Windows.Forms.ContentsResizedEventHandler(
				this.MessageControl_OnContentsResized);
			//
			// CMessagesContent
			//
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			AutoSize = true;
			AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			BackColor = System.Drawing.SystemColors.Window;
			Controls.Add(m_flowLayoutPanel);
			DoubleBuffered = true;
			Margin = new System.Windows.Forms.Padding(0);
			Name = "CMessagesContent";
			Padding = new System.Windows.Forms.Padding(35, 35, 0, 0);
			Size = new System.Drawing.Size(415, 396);
			Load += new System.EventHandler(CMessagesContent_Load);
			m_flowLayoutPanel.ResumeLayout(false);
			m_flowLayoutPanel.PerformLayout();
			m_msgsTableLayoutPanel.ResumeLayout(false);
			m_msgsTableLayoutPanel.PerformLayout();
			m_navTableLayoutPanel.ResumeLayout(false);
			m_navTableLayoutPanel.PerformLayout();
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion
	}
}

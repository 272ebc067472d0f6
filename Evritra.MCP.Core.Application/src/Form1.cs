/*
 * Shows one message in a borderless, topmost popup. The constructor swaps the designer's
 * placeholder keys for localized text and sets the images. Load hands the message to the message
 * control and stamps the show time into the options data. Ticking or clearing the check box writes
 * the flag both to the options data and to the message's user policy. The window closes from the
 * close picture or when the message control asks, and it regrows as the control reports new
 * content sizes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Evritra.TVT.Core.Logging;
using Evritra.MCP.Core.Configuration;
using Evritra.MCP.Core.Message;
using Evritra.MCP.Core.MessageControl;

namespace Evritra.MCP.Core.Application
{
	/// <summary>
	/// The popup window for one message. Program saves the same CMessage object after the window
	/// closes, so the "do not show again" policy set here is stored with it.
	/// </summary>
	public class Form1 : Form
	{
		/// <summary>
		/// Message shown here, whose user policy the check box edits in place.
		/// </summary>
		private CMessage m_message;
		/// <summary>
		/// May be null; each use checks it first.
		/// </summary>
		private COptionsData m_optionsData;

		public Form1(CMessage message, COptionsData optionsData)
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			m_message = message;
			m_optionsData = optionsData;

			// The window caption and the title label share one localized string; the designer text
			// is only the lookup key.
			Text = m_title.Text = Program.LocalStrings["IDS_TITLE"];
			m_doNotShowCheckBox.Text = Program.LocalStrings["IDS_DO_NOT_SHOW_AGAIN"];
			m_optionsLinkLabel.Text = Program.LocalStrings["IDS_OPTIONS"];
			// The close button is a PictureBox with no text, so only these properties give it a
			// name for screen readers.
			m_closeButton.AccessibleName = m_closeButton.AccessibleDescription =
				Program.LocalStrings["IDS_CLOSE"];

			Icon = ImageResources.Apos;
			m_closeButton.Image = ImageResources.LrgCloseNormal;
			m_infoPicture.Image = ImageResources.ICON_info;
			m_checkmarkPicture.Image = ImageResources.ICON_checkmark;
			m_optionsPicture.Image = ImageResources.ICON_options;

			// Some messages may not be turned off by the user.
			m_checkmarkPicture.Visible = m_doNotShowCheckBox.Visible = !m_message.HideDoNotShow;
		}

		#region Event Handlers
		private void Form1_Load(object sender, EventArgs args)
		{
			// Navigates once the window exists.
			m_messageControl.CurrentMessage = m_message;

			// Program saves the time of this popup after the window closes.
			if (null != m_optionsData)
			{
				// Local time, written only while the window opens; the value is saved after it
				// closes.
				m_optionsData.MessageLastShown = DateTime.Now;
			}
		}

		private void closeButton_Click(object sender, EventArgs args)
		{
			Close();
		}

		private void closeButton_MouseEnter(object sender, EventArgs args)
		{
			// Mouse enter and leave swap between the hot and normal images, so both must stay in
			// step with the constructor's initial image.
			m_closeButton.Image = ImageResources.LrgCloseHot;
		}

		private void closeButton_MouseLeave(object sender, EventArgs args)
		{
			m_closeButton.Image = ImageResources.LrgCloseNormal;
		}

		private void doNotShowCheckBox_CheckedChanged(object sender, EventArgs args)
		{
			try
			{
				if (null != m_optionsData)
				{
					// Runs on every toggle, so clearing the box writes false back as well as
					// setting true.
					m_optionsData.UserCheckedDoNotShowAgain = m_doNotShowCheckBox.Checked;
				}

				// GetPolicy returns a copy; AddPolicy stores the change in the message.
				CMessagePolicy policy = m_message.GetPolicy(CMessage.McpUser);
				policy.DoNotShowAgain = m_doNotShowCheckBox.Checked;
				// Without this call the edited copy would be dropped and the message would keep
				// its old policy.
				m_message.AddPolicy(policy);
			}
			catch (Exception e)
			{
				// A failure is logged and swallowed, and the window stays open. The options data
				// may already hold the new value even though the policy did not change.
				CLog.writeException("Exception setting do not show again", "Form1.doNotShowCheckBox_CheckedChanged", e);
			}
		}

		private void optionsLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs args)
		{
			Program.LaunchOptions();
		}

		private void MessageControl_OnContentsResized(object sender, ContentsResizedEventArgs args)
		{
			// Adds 2 pixels for the control's one-pixel FixedSingle border on each side. For
			// example, content of 378x238 gives a control of 380x240, and the auto-sized panels
			// and form then grow or shrink to fit.
			m_messageControl.Size = new Size(args.NewRectangle.Width + 2, args.NewRectangle.Height + 2);
		}

		private void MessageControl_OnCloseRequested(object sender, EventArgs args)
		{
			// Lets content inside the message control close the popup just as the close picture
			// does.
			Close();
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Panel m_borderPanel;
		private System.Windows.Forms.TableLayoutPanel m_tableLayoutPanel;
		private System.Windows.Forms.TableLayoutPanel m_titleTableLayoutPanel;
		private System.Windows.Forms.TableLayoutPanel m_bottomTableLayoutPanel;
		private System.Windows.Forms.PictureBox m_infoPicture;
		private System.Windows.Forms.Label m_title;
		private System.Windows.Forms.PictureBox m_closeButton;
		private Evritra.MCP.Core.MessageControl.CMessageControl m_messageControl;
		private System.Windows.Forms.PictureBox m_checkmarkPicture;
		private System.Windows.Forms.CheckBox m_doNotShowCheckBox;
		private System.Windows.Forms.PictureBox m_optionsPicture;
		private System.Windows.Forms.LinkLabel m_optionsLinkLabel;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			m_borderPanel = new System.Windows.Forms.Panel();
			m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			m_titleTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			m_bottomTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			m_infoPicture = new System.Windows.Forms.PictureBox();
			m_title = new System.Windows.Forms.Label();
			m_closeButton = new System.Windows.Forms.PictureBox();
			m_messageControl = new Evritra.MCP.Core.MessageControl.CMessageControl();
			m_checkmarkPicture = new System.Windows.Forms.PictureBox();
			m_doNotShowCheckBox = new System.Windows.Forms.CheckBox();
			m_optionsPicture = new System.Windows.Forms.PictureBox();
			m_optionsLinkLabel = new System.Windows.Forms.LinkLabel();
			m_borderPanel.SuspendLayout();
			m_tableLayoutPanel.SuspendLayout();
			m_titleTableLayoutPanel.SuspendLayout();
			m_bottomTableLayoutPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(m_infoPicture)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(m_closeButton)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(m_checkmarkPicture)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(m_optionsPicture)).BeginInit();
			SuspendLayout();
			//
			// m_infoPicture
			//
			m_infoPicture.Location = new System.Drawing.Point(0, 0);
			m_infoPicture.Margin = new System.Windows.Forms.Padding(0, 0, 7, 0);
			m_infoPicture.Name = "m_infoPicture";
			m_infoPicture.Size = new System.Drawing.Size(16, 16);
			m_infoPicture.TabIndex = 0;
			m_infoPicture.TabStop = false;
			//
			// m_title
			//
			m_title.Anchor = System.Windows.Forms.AnchorStyles.Left;
			m_title.AutoSize = true;
			m_title.Location = new System.Drawing.Point(23, 1);
			m_title.Margin = new System.Windows.Forms.Padding(0);
			m_title.Name = "m_title";
			m_title.Size = new System.Drawing.Size(58, 13);
			m_title.TabIndex = 1;
			m_title.Text = "IDS_TITLE";
			//
			// m_closeButton
			//
			m_closeButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
			m_closeButton.Cursor = System.Windows.Forms.Cursors.Hand;
			m_closeButton.Location = new System.Drawing.Point(364, 0);
			m_closeButton.Margin = new System.Windows.Forms.Padding(0);
			m_closeButton.Name = "m_closeButton";
			m_closeButton.Size = new System.Drawing.Size(16, 16);
			m_closeButton.TabIndex = 2;
			m_closeButton.TabStop = false;
			m_closeButton.Click += new System.EventHandler(closeButton_Click);
			m_closeButton.MouseEnter += new System.EventHandler(closeButton_MouseEnter);
			m_closeButton.MouseLeave += new System.EventHandler(closeButton_MouseLeave);
			//
			// m_titleTableLayoutPanel
			//
			m_titleTableLayoutPanel.AutoSize = true;
			m_titleTableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			m_titleTableLayoutPanel.ColumnCount = 3;
			m_titleTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			m_titleTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			m_titleTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			m_titleTableLayoutPanel.Controls.Add(m_infoPicture, 0, 0);
			m_titleTableLayoutPanel.Controls.Add(m_title, 1, 0);
			m_titleTableLayoutPanel.Controls.Add(m_closeButton, 2, 0);
			m_titleTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			m_titleTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
			m_titleTableLayoutPanel.Margin = new System.Windows.Forms.Padding(0, 0, 0, 7);
			m_titleTableLayoutPanel.Name = "m_titleTableLayoutPanel";
			m_titleTableLayoutPanel.RowCount = 1;
			m_titleTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			m_titleTableLayoutPanel.Size = new System.Drawing.Size(380, 16);
			m_titleTableLayoutPanel.TabIndex = 0;
			//
			// m_messageControl
			//
			m_messageControl.BackColor = System.Drawing.SystemColors.Window;
			m_messageControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			m_messageControl.CurrentMessage = null;
			m_messageControl.Location = new System.Drawing.Point(0, 23);
			m_messageControl.Margin = new System.Windows.Forms.Padding(0);
			m_messageControl.Name = "m_messageControl";
			m_messageControl.Size = new System.Drawing.Size(380, 240);
			m_messageControl.TabIndex = 1;
			m_messageControl.ContentsResized +=
				new System.Windows.Forms.ContentsResizedEventHandler(
				MessageControl_OnContentsResized);
			m_messageControl.CloseRequested += new System.EventHandler(MessageControl_OnCloseRequested);
			//
			// m_checkmarkPicture
			//
			m_checkmarkPicture.Anchor = System.Windows.Forms.AnchorStyles.Left;
			m_checkmarkPicture.Location = new System.Drawing.Point(0, 2);
			m_checkmarkPicture.Margin = new System.Windows.Forms.Padding(0, 0, 3, 0);
			m_checkmarkPicture.Name = "m_checkmarkPicture";
			m_checkmarkPicture.Size = new System.Drawing.Size(16, 16);
			m_checkmarkPicture.TabIndex = 0;
			m_checkmarkPicture.TabStop = false;
			//
			// m_doNotShowCheckBox
			//
			m_doNotShowCheckBox.Anchor = System.Windows.Forms.AnchorStyles.Left;
			m_doNotShowCheckBox.AutoSize = true;
			m_doNotShowCheckBox.Location = new System.Drawing.Point(19, 1);
			m_doNotShowCheckBox.Margin = new System.Windows.Forms.Padding(0);
			m_doNotShowCheckBox.Name = "m_doNotShowCheckBox";
			m_doNotShowCheckBox.Size = new System.Drawing.Size(150, 17);
			m_doNotShowCheckBox.TabIndex = 0;
			m_doNotShowCheckBox.Text = "IDS_DO_NOT_SHOW_AGAIN";
			m_doNotShowCheckBox.UseVisualStyleBackColor = true;
			m_doNotShowCheckBox.CheckedChanged += new System.EventHandler(doNotShowCheckBox_CheckedChanged);
			//
			// m_optionsPicture
			//
			m_optionsPicture.Anchor = System.Windows.Forms.AnchorStyles.Right;
			m_optionsPicture.Location = new System.Drawing.Point(290, 2);
			m_optionsPicture.Margin = new System.Windows.Forms.Padding(7, 0, 3, 0);
			m_optionsPicture.Name = "m_optionsPicture";
			m_optionsPicture.Size = new System.Drawing.Size(16, 16);
			m_optionsPicture.TabIndex = 0;
			m_optionsPicture.TabStop = false;
			//
			// m_optionsLinkLabel
			//
			m_optionsLinkLabel.Anchor = System.Windows.Forms.AnchorStyles.Right;
			m_optionsLinkLabel.AutoSize = true;
			m_optionsLinkLabel.Location = new System.Drawing.Point(309, 3);
			m_optionsLinkLabel.Margin = new System.Windows.Forms.Padding(0);
			m_optionsLinkLabel.Name = "m_optionsLinkLabel";
			m_optionsLinkLabel.Size = new System.Drawing.Size(71, 13);
			m_optionsLinkLabel.TabIndex = 1;
			m_optionsLinkLabel.TabStop = true;
			m_optionsLinkLabel.Text = "IDS_OPTIONS";
			m_optionsLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(optionsLinkLabel_LinkClicked);
			//
			// m_bottomTableLayoutPanel
			//
			m_bottomTableLayoutPanel.AutoSize = true;
			m_bottomTableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			m_bottomTableLayoutPanel.ColumnCount = 4;
			m_bottomTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			m_bottomTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			m_bottomTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			m_bottomTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			m_bottomTableLayoutPanel.Controls.Add(m_checkmarkPicture, 0, 0);
			m_bottomTableLayoutPanel.Controls.Add(m_doNotShowCheckBox, 1, 0);
			m_bottomTableLayoutPanel.Controls.Add(m_optionsPicture, 2, 0);
			m_bottomTableLayoutPanel.Controls.Add(m_optionsLinkLabel, 3, 0);
			m_bottomTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			m_bottomTableLayoutPanel.Location = new System.Drawing.Point(0, 270);
			m_bottomTableLayoutPanel.Margin = new System.Windows.Forms.Padding(0, 7, 0, 0);
			m_bottomTableLayoutPanel.Name = "m_bottomTableLayoutPanel";
			m_bottomTableLayoutPanel.RowCount = 1;
			m_bottomTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			m_bottomTableLayoutPanel.Size = new System.Drawing.Size(380, 20);
			m_bottomTableLayoutPanel.TabIndex = 2;
			//
			// m_tableLayoutPanel
			//
			m_tableLayoutPanel.AutoSize = true;
			m_tableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			m_tableLayoutPanel.ColumnCount = 1;
			m_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			m_tableLayoutPanel.Controls.Add(m_titleTableLayoutPanel, 0, 0);
			m_tableLayoutPanel.Controls.Add(m_messageControl, 0, 1);
			m_tableLayoutPanel.Controls.Add(m_bottomTableLayoutPanel, 0, 2);
			m_tableLayoutPanel.Location = new System.Drawing.Point(7, 7);
			m_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
			m_tableLayoutPanel.Name = "m_tableLayoutPanel";
			m_tableLayoutPanel.RowCount = 3;
			m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			m_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			m_tableLayoutPanel.Size = new System.Drawing.Size(380, 290);
			m_tableLayoutPanel.TabIndex = 0;
			//
			// m_borderPanel
			//
			m_borderPanel.AutoSize = true;
			m_borderPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			m_borderPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			m_borderPanel.Controls.Add(m_tableLayoutPanel);
			m_borderPanel.Location = new System.Drawing.Point(0, 0);
			m_borderPanel.Margin = new System.Windows.Forms.Padding(0);
			m_borderPanel.Name = "m_borderPanel";
			m_borderPanel.Padding = new System.Windows.Forms.Padding(7);
			m_borderPanel.Size = new System.Drawing.Size(396, 306);
			m_borderPanel.TabIndex = 0;
			//
			// Form1
			//
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			AutoSize = true;
			AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			BackColor = System.Drawing.SystemColors.Window;
			ClientSize = new System.Drawing.Size(396, 306);
			Controls.Add(m_borderPanel);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			Name = "Form1";
			StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			Text = "IDS_TITLE";
			TopMost = true;
			Load += new System.EventHandler(Form1_Load);
			m_borderPanel.ResumeLayout(false);
			m_borderPanel.PerformLayout();
			m_tableLayoutPanel.ResumeLayout(false);
			m_tableLayoutPanel.PerformLayout();
			m_titleTableLayoutPanel.ResumeLayout(false);
			m_titleTableLayoutPanel.PerformLayout();
			m_bottomTableLayoutPanel.ResumeLayout(false);
			m_bottomTableLayoutPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(m_infoPicture)).EndInit();
			((System.ComponentModel.ISupportInitialize)(m_closeButton)).EndInit();
			((System.ComponentModel.ISupportInitialize)(m_checkmarkPicture)).EndInit();
			((System.ComponentModel.ISupportInitialize)(m_optionsPicture)).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion
	}
}

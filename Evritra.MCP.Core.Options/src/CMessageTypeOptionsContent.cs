using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Evritra.MCP.Core.Configuration;
using Evritra.MCP.Core.Message;
using Evritra.MCP.Core.NavForm;
using Microsoft.Win32;

namespace Evritra.MCP.Core.Options
{
    /// <summary>
    /// Create this user controls "Message Type" notification options page.
    /// This page allows the user to choose to receive messages. Each of the 
    /// check boxes are image-enabled/disabled based on the users commitment 
    /// to receive them.
    /// </summary>
    public class CMessageTypeOptionsContent : NavigationPage
    {
        #region Local Variables

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// All labels and boxes sit in one top-down flow panel, so their order of addition sets the
        /// on-screen order.
        /// </summary>
        private Label m_subTitle;
        private Label m_title;
        private FlowLayoutPanel m_flowLayoutPanel;
        private CheckBox m_criticalNews;
        private Label m_criticalNewsDesc;
        private CheckBox m_usefulInfo;
        private Label m_usefulInfoDesc;
        private CheckBox m_exclusiveOffers;
        private Label m_exclusiveOffersDesc;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor takes no arguments.
        /// </summary>
        public CMessageTypeOptionsContent()
        {
            // Initialize the form contents.
            InitializeComponent();
            // These localized strings replace the designer placeholder texts. They must run after
            // InitializeComponent, which creates the labels.
            this.m_title.Text = CProgram.LocalStrings["IDS_CHOOSE_MSG_TYPES"];
            this.m_subTitle.Text = CProgram.LocalStrings["IDS_CHOOSE_MSG_TYPES_DESC"];
            this.m_criticalNews.Text = CProgram.LocalStrings["IDS_CRITICAL_NEWS"];
            this.m_criticalNewsDesc.Text = CProgram.LocalStrings["IDS_CRITICAL_NEW_DESC"];
            this.m_usefulInfo.Text = CProgram.LocalStrings["IDS_USEFUL_INFO"];
            this.m_usefulInfoDesc.Text= CProgram.LocalStrings["IDS_USEFUL_INFO_DESC"];
            this.m_exclusiveOffers.Text = CProgram.LocalStrings["IDS_EXCLUSIVE_OFFERS"];
            this.m_exclusiveOffersDesc.Text = CProgram.LocalStrings["IDS_EXCLUSIVE_OFFERS_DESC"];
            // Initialize global user preference styles
            SystemEvents.UserPreferenceChanged += new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
            // Applied once here so the title colour is right before the first preference change
            // arrives.
            ProcessSystemColorsChanged();
        }

        #endregion
        #region NavigationPage Members

        /// <summary>
        /// This method is called by NavigationHost when the navigation 
        /// page is loaded. The method must initialize the controls with 
        /// the data supplied by the specified object for the page.
        /// </summary>
        /// <param name="data">The data object for the page.</param>
        public override void ReadSettings(Object data)
        {
            COptionsData configData = data as COptionsData;
            // Data of any other type is ignored, so the boxes keep their current state.
            if (configData != null)
            {
                // Each box reflects one bit of the flags value. Other bits in SelectedMessageTypes
                // are ignored when reading.
                m_criticalNews.Checked = ((configData.SelectedMessageTypes &
                                               MessageTypes.CriticalNews) != 0);
                m_usefulInfo.Checked = ((configData.SelectedMessageTypes &
                                             MessageTypes.UsefulTips) != 0);
                m_exclusiveOffers.Checked = ((configData.SelectedMessageTypes &
                                                  MessageTypes.ExclusiveOffers) != 0);
            }
        }

        /// <summary>
        /// This method is called by NavigationHost when the user navigates 
        /// away from the page. The method must write the settings to the 
        /// data object that are specified in the page.
        /// </summary>
        /// <param name="data">The data object for the page.</param>
        public override void WriteSettings(Object data)
        {
            COptionsData configData = data as COptionsData;
            // Data of any other type is left untouched.
            if (configData != null)
            {
                // Starting from AllMessages and clearing only the unchecked bits keeps
                // CriticalNews always set, since its check box is disabled and never cleared here.
                // Any MessageTypes bit without a check box on this page is also always written as
                // set.
                configData.SelectedMessageTypes = MessageTypes.AllMessages;
                // If user unchecks the usefulinfo checkbox clear out the UsefulTips bit in
                // the SeletedMessageTypes data member of the ConfigData class.
                if (!m_usefulInfo.Checked)
                    configData.SelectedMessageTypes &=
                        ~MessageTypes.UsefulTips;

                // If user unchecks the exclusive offers checkbox clear out the ExclusiveOffers 
                // bit in the SelectedMessageTypes data member of the ConfigData class.
                if (!m_exclusiveOffers.Checked)
                    configData.SelectedMessageTypes &=
                        ~MessageTypes.ExclusiveOffers;
            }
        }

        #endregion

        #region Event handlers/callback functions

        /// <summary>
        /// "Checked" property is being changed.
        /// </summary>
        /// <param name="sender">Object sending the event.</param>
        /// <param name="e">Event arguments.</param>
        private void Checkbox_OnCheckedChanged(Object sender, EventArgs e)
        {
            // Set the IsDirty flag, so the page knows that the data is modified.
            this.IsDirty = true;
        }
        #endregion
        #region User Preference Changed handler

        /// <summary>
        /// System Event Handler to update the page based User preference changes.
        /// </summary>
        /// <param name="sender">Object that sends the eveent.</param>
        /// <param name="args">Event arguments.</param>
        public void SystemEvents_UserPreferenceChanged(Object sender, UserPreferenceChangedEventArgs args)
        {
            ProcessSystemColorsChanged();
        }
        private void ProcessSystemColorsChanged()
        {
            // In high contrast mode the title uses the system text colour instead of the fixed
            // page title colour so it stays readable.
            this.m_title.ForeColor = SystemInformation.HighContrast ? SystemColors.WindowText : NavigationPage.TitleColor;
        }
        #endregion
        #region Loader

        /// <summary>
        /// Handler for the Load event.
        /// </summary>
        /// <param name="sender">Object that sends the event.</param>
        /// <param name="e">Event arguments.</param>
        private void CMessageTypeOptionsContent_Load(object sender, EventArgs e)
        {
            // The check box captions use the page font made bold, so they follow the page font
            // rather than the designer setting.
            Font font = new Font(Font.FontFamily, Font.SizeInPoints, Font.Style|FontStyle.Bold, GraphicsUnit.Point,
                                 Font.GdiCharSet, Font.GdiVerticalFont);
            m_criticalNews.Font= m_usefulInfo.Font = m_exclusiveOffers.Font = font;
            // The title is enlarged by half of its own size, for example 8.25 pt becomes 12.375
            // pt. Each Load builds a new font from the current title font, so a second Load would
            // enlarge it again.
            this.m_title.Font = new Font(m_title.Font.FontFamily, m_title.Font.Size * 1.5f, m_title.Font.Style, m_title.Font.Unit, m_title.Font.GdiCharSet, m_title.Font.GdiVerticalFont);
        }
        #endregion

        #region IDispose Members

        /// <summary>
        /// Overridden Dispose method to clean up unmanaged resources.
        /// </summary>
        /// <param name="disposing">Flag indicating dispose status.</param>
        protected override void Dispose(bool disposing)
        {
            // Managed cleanup runs only on an explicit Dispose, not from a finalizer.
            if (disposing)
            {
                // The handler is removed on dispose because SystemEvents is static and would
                // otherwise keep this page alive and call into disposed controls.
                SystemEvents.UserPreferenceChanged -= new UserPreferenceChangedEventHandler(SystemEvents_UserPreferenceChanged);
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated coded

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_subTitle = new System.Windows.Forms.Label();
            this.m_title = new System.Windows.Forms.Label();
            this.m_flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_criticalNews = new System.Windows.Forms.CheckBox();
            this.m_criticalNewsDesc = new System.Windows.Forms.Label();
            this.m_usefulInfo = new System.Windows.Forms.CheckBox();
            this.m_usefulInfoDesc = new System.Windows.Forms.Label();
            this.m_exclusiveOffers = new System.Windows.Forms.CheckBox();
            this.m_exclusiveOffersDesc = new System.Windows.Forms.Label();
            this.m_flowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_subTitle
            // 
            this.m_subTitle.AutoSize = true;
            this.m_subTitle.Location = new System.Drawing.Point(0, 27);
            this.m_subTitle.Margin = new System.Windows.Forms.Padding(0, 0, 0, 28);
            this.m_subTitle.Name = "m_subTitle";
            this.m_subTitle.Size = new System.Drawing.Size(89, 13);
            this.m_subTitle.TabIndex = 4;
            this.m_subTitle.Text = "IDS_SUB_TITLE";
            // 
            // m_title
            // 
            this.m_title.AutoSize = true;
            this.m_title.Location = new System.Drawing.Point(0, 0);
            this.m_title.Margin = new System.Windows.Forms.Padding(0, 0, 0, 14);
            this.m_title.Name = "m_title";
            this.m_title.Size = new System.Drawing.Size(124, 13);
            this.m_title.TabIndex = 3;
            this.m_title.Text = "IDS_MESSAGE_TYPES";
            // 
            // m_flowLayoutPanel
            // 
            this.m_flowLayoutPanel.AutoSize = true;
            this.m_flowLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_flowLayoutPanel.Controls.Add(this.m_title);
            this.m_flowLayoutPanel.Controls.Add(this.m_subTitle);
            this.m_flowLayoutPanel.Controls.Add(this.m_criticalNews);
            this.m_flowLayoutPanel.Controls.Add(this.m_criticalNewsDesc);
            this.m_flowLayoutPanel.Controls.Add(this.m_usefulInfo);
            this.m_flowLayoutPanel.Controls.Add(this.m_usefulInfoDesc);
            this.m_flowLayoutPanel.Controls.Add(this.m_exclusiveOffers);
            this.m_flowLayoutPanel.Controls.Add(this.m_exclusiveOffersDesc);
            this.m_flowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_flowLayoutPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.m_flowLayoutPanel.Location = new System.Drawing.Point(35, 35);
            this.m_flowLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_flowLayoutPanel.Name = "m_flowLayoutPanel";
            this.m_flowLayoutPanel.Size = new System.Drawing.Size(204, 200);
            this.m_flowLayoutPanel.TabIndex = 6;
            this.m_flowLayoutPanel.WrapContents = false;
            // 
            // m_criticalNews
            // 
            this.m_criticalNews.AutoSize = true;
            this.m_criticalNews.Enabled = false;
            this.m_criticalNews.Location = new System.Drawing.Point(14, 68);
            this.m_criticalNews.Margin = new System.Windows.Forms.Padding(14, 0, 0, 0);
            this.m_criticalNews.Name = "m_criticalNews";
            this.m_criticalNews.Size = new System.Drawing.Size(137, 17);
            this.m_criticalNews.TabIndex = 0;
            this.m_criticalNews.Text = "IDS_CRITICAL_NEWS";
            this.m_criticalNews.UseVisualStyleBackColor = true;
            this.m_criticalNews.CheckedChanged += new System.EventHandler(this.Checkbox_OnCheckedChanged);
            // 
            // m_criticalNewsDesc
            // 
            this.m_criticalNewsDesc.AutoSize = true;
            this.m_criticalNewsDesc.Enabled = false;
            this.m_criticalNewsDesc.Location = new System.Drawing.Point(31, 85);
            this.m_criticalNewsDesc.Margin = new System.Windows.Forms.Padding(31, 0, 0, 14);
            this.m_criticalNewsDesc.Name = "m_criticalNewsDesc";
            this.m_criticalNewsDesc.Size = new System.Drawing.Size(153, 13);
            this.m_criticalNewsDesc.TabIndex = 1;
            this.m_criticalNewsDesc.Text = "IDS_CRITICAL_NEWS_DESC";
            // 
            // m_usefulInfo
            // 
            this.m_usefulInfo.AutoSize = true;
            this.m_usefulInfo.Location = new System.Drawing.Point(14, 112);
            this.m_usefulInfo.Margin = new System.Windows.Forms.Padding(14, 0, 0, 0);
            this.m_usefulInfo.Name = "m_usefulInfo";
            this.m_usefulInfo.Size = new System.Drawing.Size(123, 17);
            this.m_usefulInfo.TabIndex = 2;
            this.m_usefulInfo.Text = "IDS_USEFUL_INFO";
            this.m_usefulInfo.UseVisualStyleBackColor = true;
            this.m_usefulInfo.CheckedChanged += new System.EventHandler(this.Checkbox_OnCheckedChanged);
            // 
            // m_usefulInfoDesc
            // 
            this.m_usefulInfoDesc.AutoSize = true;
            this.m_usefulInfoDesc.Location = new System.Drawing.Point(31, 129);
            this.m_usefulInfoDesc.Margin = new System.Windows.Forms.Padding(31, 0, 0, 14);
            this.m_usefulInfoDesc.Name = "m_usefulInfoDesc";
            this.m_usefulInfoDesc.Size = new System.Drawing.Size(139, 13);
            this.m_usefulInfoDesc.TabIndex = 3;
            this.m_usefulInfoDesc.Text = "IDS_USEFUL_INFO_DESC";
            // 
            // m_exclusiveOffers
            // 
            this.m_exclusiveOffers.AutoSize = true;
            this.m_exclusiveOffers.Location = new System.Drawing.Point(14, 156);
            this.m_exclusiveOffers.Margin = new System.Windows.Forms.Padding(14, 0, 0, 0);
            this.m_exclusiveOffers.Name = "m_exclusiveOffers";
            this.m_exclusiveOffers.Size = new System.Drawing.Size(157, 17);
            this.m_exclusiveOffers.TabIndex = 4;
            this.m_exclusiveOffers.Text = "IDS_EXCLUSIVE_OFFERS";
            this.m_exclusiveOffers.UseVisualStyleBackColor = true;
            this.m_exclusiveOffers.CheckedChanged += new System.EventHandler(this.Checkbox_OnCheckedChanged);
            // 
            // m_exclusiveOffersDesc
            // 
            this.m_exclusiveOffersDesc.AutoSize = true;
            this.m_exclusiveOffersDesc.Location = new System.Drawing.Point(31, 173);
            this.m_exclusiveOffersDesc.Margin = new System.Windows.Forms.Padding(31, 0, 0, 14);
            this.m_exclusiveOffersDesc.Name = "m_exclusiveOffersDesc";
            this.m_exclusiveOffersDesc.Size = new System.Drawing.Size(173, 13);
            this.m_exclusiveOffersDesc.TabIndex = 5;
            this.m_exclusiveOffersDesc.Text = "IDS_EXCLUSIVE_OFFERS_DESC";
            // 
            // CMessageTypeOptionsContent
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.m_flowLayoutPanel);
            this.DoubleBuffered = true;
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "CMessageTypeOptionsContent";
            this.Padding = new System.Windows.Forms.Padding(35, 35, 0, 0);
            this.Size = new System.Drawing.Size(239, 235);
            this.Load += new System.EventHandler(this.CMessageTypeOptionsContent_Load);
            this.m_flowLayoutPanel.ResumeLayout(false);
            this.m_flowLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}

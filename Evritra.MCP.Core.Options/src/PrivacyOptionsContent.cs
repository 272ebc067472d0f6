/*
 * Builds an options page with two icon lists of program paths, suggested programs on the left and
 * restricted programs on the right, and moves paths between them. ReadSettings receives a
 * COptionsData and asks its LoadAppLists to fill two empty path lists, which become list rows.
 * Each row keeps its full path in Tag and as its image key. The add, remove and browse handlers
 * change the COptionsData lists and the two ListViews together and set IsDirty, so the options
 * object and the screen stay in step. IndexedResourceStrings looks up text by ID in an embedded
 * string table.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using Evritra.MCP.Core.Configuration;
using Evritra.MCP.Core.NavForm;
using Evritra.TVT.Core.Logging;
using Microsoft.Win32;
namespace Evritra.MCP.Core.Options
{
   /// <summary>
   /// The page derives from NavigationPage and overrides its ReadSettings and WriteSettings. It
   /// sets the inherited IsDirty flag whenever a path changes lists.
   /// </summary>
   public class CPrivacyOptionsContent : NavigationPage
   {
      // Required designer variable.
      private IContainer components = null;

      private FlowLayoutPanel m_flowLayoutPanel;
      private Label m_title;
      private Label m_subTitle;
      private TableLayoutPanel tableLayoutPanel2;
      private FlowLayoutPanel flowLayoutPanel1;
      private Button m_addButton;
      private Button m_removeButton;
      private ListView m_restrictedAppListBox;
      private ListView m_suggestedAppListBox;
      private Button m_browseForAppButton;
      private ColumnHeader m_restrictedAppListColumnHeader;
      private ColumnHeader m_suggestedApplicationListHeader;

      /// <summary>
      /// Only ReadSettings sets this field, and the add, remove and browse handlers use it without
      /// a null check, so ReadSettings must run before any of those clicks.
      /// </summary>
      private COptionsData m_optionsData;

      public CPrivacyOptionsContent()
      {
         // This call is required by the Windows.Forms Designer.
         InitializeComponent();

         // Any exception in this block is logged rather than thrown, so construction still
         // finishes, keeping whatever steps ran before the failure.
         try
         {
            m_title.Text = CProgram.LocalStrings["IDS_CHANGE_PRIVACY_SETTINGS"];
            m_subTitle.Text = CProgram.LocalStrings["IDS_CHANGE_PRIVACY_SETTINGS_DESC"];
            m_browseForAppButton.Text = CProgram.LocalStrings["IDS_BROWSE"];
            // The arrows follow the layout: Add moves rows from the left (suggested) list to the
            // right (restricted) list, and Remove moves them back.
            m_addButton.Text = CProgram.LocalStrings["IDS_ADD"] + " ->";
            m_removeButton.Text = "<- " + CProgram.LocalStrings["IDS_REMOVE"];
            m_suggestedApplicationListHeader.Text = CProgram.LocalStrings["IDS_PROGRAMS"];
            m_restrictedAppListColumnHeader.Text = CProgram.LocalStrings["IDS_DONT_INTERRUPT_LIST"];

            // This sets the title colour once at start-up, through the same method that later
            // preference changes use.
            ProcessSystemColorsChanged();
            m_addButton.Enabled = false;
            m_addButton.Enabled = false;

            m_suggestedAppListBox.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
            m_restrictedAppListBox.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
            m_suggestedAppListBox.ShowItemToolTips = true;
            m_suggestedAppListBox.Sorting = SortOrder.Ascending;
            m_restrictedAppListBox.ShowItemToolTips = true;
            m_restrictedAppListBox.Sorting = SortOrder.Ascending;
            // Both lists report selection changes here, and each handler then recomputes its
            // button from the whole current selection.
            m_suggestedAppListBox.ItemSelectionChanged +=
               new ListViewItemSelectionChangedEventHandler(m_suggestedAppListBox_ItemSelectionChanged);
            m_restrictedAppListBox.ItemSelectionChanged +=
               new ListViewItemSelectionChangedEventHandler(m_restrictedAppListBox_ItemSelectionChanged);
            // SystemEvents is static and holds a reference to this page until Dispose
            // unsubscribes.
            SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
            // Both lists are still empty here, so these calls leave Add and Remove disabled until
            // a row is selected.
            processRestrictedListBoxSelection();
            processSuggestedListBoxSelection();

         }
         catch (Exception ex)
         {
            CLog.writeError(ex.Message,
               "CPrivacyOptionsContent:public CPrivacyOptionsContent()");
         }
      }

      /// <summary> 
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing)
         {
            // Extra setp we need to get this from leaking.
            SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;

            if (components != null)
            {
               components.Dispose();
            }
         }
         base.Dispose(disposing);
      }

      #region Designer generated code

      /// <summary> 
      /// Required method for Designer support - do not modify 
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this.m_flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
         this.m_title = new System.Windows.Forms.Label();
         this.m_subTitle = new System.Windows.Forms.Label();
         this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
         this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
         this.m_addButton = new System.Windows.Forms.Button();
         this.m_removeButton = new System.Windows.Forms.Button();
         this.m_restrictedAppListBox = new System.Windows.Forms.ListView();
         this.m_restrictedAppListColumnHeader = new System.Windows.Forms.ColumnHeader();
         this.m_suggestedAppListBox = new System.Windows.Forms.ListView();
         this.m_suggestedApplicationListHeader = new System.Windows.Forms.ColumnHeader();
         this.m_browseForAppButton = new System.Windows.Forms.Button();
         this.m_flowLayoutPanel.SuspendLayout();
         this.tableLayoutPanel2.SuspendLayout();
         this.flowLayoutPanel1.SuspendLayout();
         this.SuspendLayout();
         // 
         // m_flowLayoutPanel
         // 
         this.m_flowLayoutPanel.AutoSize = true;
         this.m_flowLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.m_flowLayoutPanel.Controls.Add(this.m_title);
         this.m_flowLayoutPanel.Controls.Add(this.m_subTitle);
         this.m_flowLayoutPanel.Controls.Add(this.tableLayoutPanel2);
         this.m_flowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
         this.m_flowLayoutPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
         this.m_flowLayoutPanel.Location = new System.Drawing.Point(35, 35);
         this.m_flowLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
         this.m_flowLayoutPanel.Name = "m_flowLayoutPanel";
         this.m_flowLayoutPanel.Size = new System.Drawing.Size(483, 336);
         this.m_flowLayoutPanel.TabIndex = 19;
         this.m_flowLayoutPanel.WrapContents = false;
         // 
         // m_title
         // 
         this.m_title.AutoSize = true;
         this.m_title.Location = new System.Drawing.Point(0, 0);
         this.m_title.Margin = new System.Windows.Forms.Padding(0, 0, 0, 14);
         this.m_title.Name = "m_title";
         this.m_title.Size = new System.Drawing.Size(188, 13);
         this.m_title.TabIndex = 1;
         this.m_title.Text = "IDS_CHANGE_PRIVACY_SETTINGS";
         // 
         // m_subTitle
         // 
         this.m_subTitle.AutoSize = true;
         this.m_subTitle.Location = new System.Drawing.Point(0, 27);
         this.m_subTitle.Margin = new System.Windows.Forms.Padding(0, 0, 0, 28);
         this.m_subTitle.Name = "m_subTitle";
         this.m_subTitle.Size = new System.Drawing.Size(223, 13);
         this.m_subTitle.TabIndex = 2;
         this.m_subTitle.Text = "IDS_CHANGE_PRIVACY_SETTINGS_DESC";
         // 
         // tableLayoutPanel2
         // 
         this.tableLayoutPanel2.AutoSize = true;
         this.tableLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.tableLayoutPanel2.ColumnCount = 3;
         this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
         this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
         this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
         this.tableLayoutPanel2.Controls.Add(this.flowLayoutPanel1, 1, 1);
         this.tableLayoutPanel2.Controls.Add(this.m_restrictedAppListBox, 2, 1);
         this.tableLayoutPanel2.Controls.Add(this.m_suggestedAppListBox, 0, 1);
         this.tableLayoutPanel2.Controls.Add(this.m_browseForAppButton, 2, 2);
         this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 68);
         this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
         this.tableLayoutPanel2.Name = "tableLayoutPanel2";
         this.tableLayoutPanel2.RowCount = 3;
         this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
         this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
         this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle());
         this.tableLayoutPanel2.Size = new System.Drawing.Size(483, 268);
         this.tableLayoutPanel2.TabIndex = 3;
         this.tableLayoutPanel2.TabStop = true;
         // 
         // flowLayoutPanel1
         // 
         this.flowLayoutPanel1.Anchor = System.Windows.Forms.AnchorStyles.None;
         this.flowLayoutPanel1.AutoSize = true;
         this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.flowLayoutPanel1.Controls.Add(this.m_addButton);
         this.flowLayoutPanel1.Controls.Add(this.m_removeButton);
         this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
         this.flowLayoutPanel1.Location = new System.Drawing.Point(191, 85);
         this.flowLayoutPanel1.Name = "flowLayoutPanel1";
         this.flowLayoutPanel1.Padding = new System.Windows.Forms.Padding(7);
         this.flowLayoutPanel1.Size = new System.Drawing.Size(101, 67);
         this.flowLayoutPanel1.TabIndex = 6;
         this.flowLayoutPanel1.TabStop = true;
         this.flowLayoutPanel1.WrapContents = false;
         // 
         // m_addButton
         // 
         this.m_addButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
         this.m_addButton.AutoSize = true;
         this.m_addButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.m_addButton.Location = new System.Drawing.Point(18, 7);
         this.m_addButton.Margin = new System.Windows.Forms.Padding(0, 0, 0, 7);
         this.m_addButton.Name = "m_addButton";
         this.m_addButton.Size = new System.Drawing.Size(64, 23);
         this.m_addButton.TabIndex = 7;
         this.m_addButton.Text = "IDS_ADD";
         this.m_addButton.UseVisualStyleBackColor = true;
         this.m_addButton.Click += new System.EventHandler(this.m_addButton_Click);
         // 
         // m_removeButton
         // 
         this.m_removeButton.Anchor = System.Windows.Forms.AnchorStyles.Top;
         this.m_removeButton.AutoSize = true;
         this.m_removeButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.m_removeButton.Location = new System.Drawing.Point(7, 37);
         this.m_removeButton.Margin = new System.Windows.Forms.Padding(0);
         this.m_removeButton.Name = "m_removeButton";
         this.m_removeButton.Size = new System.Drawing.Size(87, 23);
         this.m_removeButton.TabIndex = 8;
         this.m_removeButton.Text = "IDS_REMOVE";
         this.m_removeButton.UseVisualStyleBackColor = true;
         this.m_removeButton.Click += new System.EventHandler(this.m_removeButton_Click);
         // 
         // m_restrictedAppListBox
         // 
         this.m_restrictedAppListBox.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_restrictedAppListColumnHeader});
         this.m_restrictedAppListBox.FullRowSelect = true;
         this.m_restrictedAppListBox.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
         this.m_restrictedAppListBox.HideSelection = false;
         this.m_restrictedAppListBox.Location = new System.Drawing.Point(295, 0);
         this.m_restrictedAppListBox.Margin = new System.Windows.Forms.Padding(0);
         this.m_restrictedAppListBox.MinimumSize = new System.Drawing.Size(188, 238);
         this.m_restrictedAppListBox.Name = "m_restrictedAppListBox";
         this.m_restrictedAppListBox.Size = new System.Drawing.Size(188, 238);
         this.m_restrictedAppListBox.TabIndex = 10;
         this.m_restrictedAppListBox.UseCompatibleStateImageBehavior = false;
         this.m_restrictedAppListBox.View = System.Windows.Forms.View.Details;
         // 
         // m_restrictedAppListColumnHeader
         // 
         this.m_restrictedAppListColumnHeader.Text = "Restricted Applications";
         this.m_restrictedAppListColumnHeader.Width = 182;
         // 
         // m_suggestedAppListBox
         // 
         this.m_suggestedAppListBox.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_suggestedApplicationListHeader});
         this.m_suggestedAppListBox.FullRowSelect = true;
         this.m_suggestedAppListBox.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
         this.m_suggestedAppListBox.HideSelection = false;
         this.m_suggestedAppListBox.Location = new System.Drawing.Point(0, 0);
         this.m_suggestedAppListBox.Margin = new System.Windows.Forms.Padding(0);
         this.m_suggestedAppListBox.MinimumSize = new System.Drawing.Size(188, 238);
         this.m_suggestedAppListBox.Name = "m_suggestedAppListBox";
         this.m_suggestedAppListBox.ShowItemToolTips = true;
         this.m_suggestedAppListBox.Size = new System.Drawing.Size(188, 238);
         this.m_suggestedAppListBox.TabIndex = 5;
         this.m_suggestedAppListBox.UseCompatibleStateImageBehavior = false;
         this.m_suggestedAppListBox.View = System.Windows.Forms.View.Details;
         // 
         // m_suggestedApplicationListHeader
         // 
         this.m_suggestedApplicationListHeader.Text = "Suggested Applications";
         this.m_suggestedApplicationListHeader.Width = 180;
         // 
         // m_browseForAppButton
         // 
         this.m_browseForAppButton.Anchor =
            System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
         this.m_browseForAppButton.AutoSize = true;
         this.m_browseForAppButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.m_browseForAppButton.Location = new System.Drawing.Point(394, 245);
         this.m_browseForAppButton.Margin = new System.Windows.Forms.Padding(0, 7, 0, 0);
         this.m_browseForAppButton.Name = "m_browseForAppButton";
         this.m_browseForAppButton.Size = new System.Drawing.Size(89, 23);
         this.m_browseForAppButton.TabIndex = 11;
         this.m_browseForAppButton.Text = "IDS_BROWSE";
         this.m_browseForAppButton.UseVisualStyleBackColor = true;
         this.m_browseForAppButton.Click += new System.EventHandler(this.Browse_OnClick);
         // 
         // CPrivacyOptionsContent
         // 
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
         this.AutoSize = true;
         this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
         this.BackColor = System.Drawing.SystemColors.Window;
         this.Controls.Add(this.m_flowLayoutPanel);
         this.DoubleBuffered = true;
         this.Margin = new System.Windows.Forms.Padding(0);
         this.Name = "CPrivacyOptionsContent";
         this.Padding = new System.Windows.Forms.Padding(35, 35, 0, 0);
         this.Size = new System.Drawing.Size(518, 371);
         this.Load += new System.EventHandler(this.CPrivacyOptionsContent_OnLoad);
         this.m_flowLayoutPanel.ResumeLayout(false);
         this.m_flowLayoutPanel.PerformLayout();
         this.tableLayoutPanel2.ResumeLayout(false);
         this.tableLayoutPanel2.PerformLayout();
         this.flowLayoutPanel1.ResumeLayout(false);
         this.flowLayoutPanel1.PerformLayout();
         this.ResumeLayout(false);
         this.PerformLayout();

      }

      #endregion

      /// <summary>
      /// Runs once for each item whose selected state flips, so a multi-row change may call this
      /// several times. The result depends only on the final selection.
      /// </summary>
      private void m_suggestedAppListBox_ItemSelectionChanged(object sender,
         ListViewItemSelectionChangedEventArgs e)
      {
         processSuggestedListBoxSelection();
      }

      /// <summary>
      /// Add is enabled exactly when at least one suggested row is selected. The null checks let
      /// this run safely before the controls are built.
      /// </summary>
      private void processSuggestedListBoxSelection()
      {
         if (m_suggestedAppListBox != null && m_suggestedAppListBox.SelectedItems != null &&
             m_suggestedAppListBox.SelectedItems.Count > 0)
         {
            m_addButton.Enabled = true;
         }
         else
         {
            m_addButton.Enabled = false;
         }
      }

      private void m_restrictedAppListBox_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
      {
         processRestrictedListBoxSelection();
      }

      /// <summary>
      /// Remove is enabled exactly when at least one restricted row is selected.
      /// </summary>
      private void processRestrictedListBoxSelection()
      {
         if (m_restrictedAppListBox != null && m_restrictedAppListBox.SelectedItems != null &&
             m_restrictedAppListBox.SelectedItems.Count > 0)
         {
            m_removeButton.Enabled = true;
         }
         else
         {
            m_removeButton.Enabled = false;
         }
      }

      /// <summary>
      /// The flag is static, so it is shared by every instance of this page for the life of the
      /// process.
      /// </summary>
      public static bool Browsed
      {
         get { return s_hasBrowsed; }
      }

      /// <summary>
      /// Browse_OnClick sets this to true the first time it runs. That first dialog opens in
      /// Program Files, and later dialogs use RestoreDirectory instead.
      /// </summary>
      public static bool s_hasBrowsed = false;

      /// <summary>
      /// Only the exact type COptionsData passes the GetType test. A subclass throws
      /// ArgumentException, and null data makes data.GetType() throw.
      /// </summary>
      public override void ReadSettings(object data)
      {
         base.ReadSettings(data);

         if (data.GetType() != typeof(COptionsData))
         {
            throw new ArgumentException(
               "Parameter not of type MCP.Core.Configuration.COptionsData", "data");
         }
         try
         {
            m_optionsData = (COptionsData)data;
            ArrayList restrictedAppList = new ArrayList();
            ArrayList suggestedAppList = new ArrayList();
            // Rows are added only when LoadAppLists returns true, and they are appended to
            // whatever the two ListViews already hold.
            if (m_optionsData.LoadAppLists(restrictedAppList, suggestedAppList))
            {
               loadRestrictedAppListBox(restrictedAppList);
               loadSuggestedAppListBox(suggestedAppList);
            }
         }
         catch (Exception exc)
         {
            CLog.writeError(exc.Message,
               "Loading Options Data from options Object CPrivacyOptionsContent:public override void ReadSettings(object data)");
            return; //can't really do anything here
         }
      }

      /// <summary>
      /// Nothing is written here, because every add, remove and browse action already updates
      /// m_optionsData directly.
      /// </summary>
      public override void WriteSettings(object data)
      {
      }

      /// <summary>
      /// Runs when the page loads, after both buttons have auto-sized to their localized texts.
      /// </summary>
      private void CPrivacyOptionsContent_OnLoad(object sender, EventArgs e)
      {
         try
         {
            //get the size of the wider of the two buttons and set both to that width
            int width = Math.Max(m_addButton.Width, m_removeButton.Width);
            // Example: an Add button of 64x23 and a Remove button of 87x23 both become 87x23.
            int height = Math.Max(m_addButton.Height, m_removeButton.Height);

            //turn off auto sizing and set the heights and widths explicitly so the buttons look alike
            m_addButton.AutoSize = m_removeButton.AutoSize = false;
            // AutoSize is switched off first; otherwise the controls would keep sizing themselves
            // to their text and drop these explicit sizes.
            m_addButton.Width = m_removeButton.Width = width;
            m_addButton.Height = m_removeButton.Height = height;

            //Set title secondary style
            m_title.Font = new Font(m_title.Font.FontFamily, m_title.Font.Size*1.5f, m_title.Font.Style, m_title.Font.Unit,
               m_title.Font.GdiCharSet, m_title.Font.GdiVerticalFont);

            // highlight the top row in appListBox
            if (m_suggestedAppListBox.Items.Count > 0)
            {
               // The lists sort ascending, so row 0 is the first description alphabetically.
               // Selecting it raises ItemSelectionChanged, which enables Add.
               m_suggestedAppListBox.Items[0].Selected = true;
               m_suggestedAppListBox.Items[0].Focused = true;
            }

            m_suggestedAppListBox.Focus();
         }
         catch (Exception exc)
         {
            CLog.writeError(
               "Message = " + exc.Message
                  + "\nStackTrace = " + exc.Message,
               "Loading Options Data from options Object CPrivacyOptionsContent:public override void ReadSettings(object data)");
         }
      }


      /// <summary>
      /// Throws on a null list; otherwise it fills the suggested ListView through loadAppList.
      /// </summary>
      private bool loadSuggestedAppListBox(ArrayList list)
      {
         bool bRtn = false;

         if (list == null)
         {
            throw new ArgumentNullException("list", "list is null");
         }

         bRtn = loadAppList(list, m_suggestedAppListBox);

         return bRtn;
      }

      /// <summary>
      /// Throws on a null list; otherwise it fills the restricted ListView through loadAppList.
      /// </summary>
      private bool loadRestrictedAppListBox(ArrayList list)
      {
         bool bRtn = false;

         if (list == null)
         {
            throw new ArgumentNullException("list", "list is null");
         }

         bRtn = loadAppList(list, m_restrictedAppListBox);

         return bRtn;
      }

      /// <summary>
      /// Both ListView arguments share this loader. It creates a 24-bit image list the first time
      /// and then adds one row for each path whose file exists now.
      /// </summary>
      private bool loadAppList(ArrayList appPaths, ListView boxToFill)
      {
         bool bRtn = false;

         if (appPaths == null)
         {
            throw new ArgumentNullException("appPaths", "Argument is null");
         }

         if (boxToFill == null)
         {
            throw new ArgumentNullException("boxToFill", "Argument is null");
         }

         try
         {
            // load icons and descriptions
            if (boxToFill.SmallImageList == null)
            {
               // addItemToAppList stores each icon in this image list, so the list must exist
               // before any row is added.
               boxToFill.SmallImageList = new ImageList();
               boxToFill.SmallImageList.ColorDepth = ColorDepth.Depth24Bit;
            }

            // Each entry is cast to string. A non-string entry throws here, which is logged and
            // stops the rest of the loop.
            for (int i = 0; i < appPaths.Count; i++)
            {
               // File.Exists returns false for a missing file, a null entry or a malformed path,
               // so such paths are skipped without a message.
               if (File.Exists((string)appPaths[i]))
               {
                  addItemToAppList((string)appPaths[i], boxToFill);
               }
            }
         }
         catch (Exception exc)
         {
            CLog.writeError(
               "Message = " + exc.Message
                  + "\nStackTrace = " + exc.Message,
               "Loading AppList CPrivacyOptions:private bool loadAppList(ArrayList appPaths, ListView boxToFill)");
         }

         return bRtn;
      }

      /// <summary>
      /// System color changed.
      /// </summary>
      public void SystemEvents_UserPreferenceChanged(object sender, UserPreferenceChangedEventArgs args)
      {
         // UserPreferenceChanged fires for many kinds of preference change, not only colours. The
         // recolour is cheap, so it runs for all of them.
         ProcessSystemColorsChanged();
      }

      private void ProcessSystemColorsChanged()
      {
         // In high-contrast mode the title uses the system window text colour; otherwise it uses
         // TitleColor.
         m_title.ForeColor = SystemInformation.HighContrast
            ? SystemColors.WindowText
            : TitleColor;
      }

      /// <summary>
      /// For each selected suggested row, the path moves from the suggested list to the restricted
      /// list in m_optionsData, and the row moves between the ListViews.
      /// </summary>
      private void m_addButton_Click(object sender, EventArgs e)
      {
         ListView.SelectedListViewItemCollection items = m_suggestedAppListBox.SelectedItems;

         if (items != null && items.Count > 0)
         {
            foreach (ListViewItem item in items)
            {
               m_optionsData.RemoveFromSuggestedAppList((string)item.Tag);
               m_optionsData.AddToRestrictedAppList((string)item.Tag);

               removeItemFromAppList(item, m_suggestedAppListBox);
               addItemToAppList((string)item.Tag, m_restrictedAppListBox);
               IsDirty = true;
            }

            // highlight the top row in appListBox
            if (m_suggestedAppListBox.Items.Count > 0)
            {
               // The restricted list has just received rows, so when the suggested list is empty,
               // row 0 of the restricted list exists.
               m_suggestedAppListBox.Items[0].Selected = true;
               m_suggestedAppListBox.Focus();
            }
            else
               m_restrictedAppListBox.Items[0].Selected = true;
         }
      }

      /// <summary>
      /// This mirrors the Add handler in the other direction: each selected restricted row goes
      /// back to the suggested list in both m_optionsData and the ListViews.
      /// </summary>
      private void m_removeButton_Click(object sender, EventArgs e)
      {
         ListView.SelectedListViewItemCollection items = m_restrictedAppListBox.SelectedItems;

         if (items != null && items.Count > 0)
         {
            foreach (ListViewItem item in items)
            {
               m_optionsData.RemoveFromRestrictedAppList((string)item.Tag);
               m_optionsData.AddToSuggestedAppList((string)item.Tag);

               removeItemFromAppList(item, m_restrictedAppListBox);
               addItemToAppList((string)item.Tag, m_suggestedAppListBox);
               IsDirty = true;
            }

            // highlight the top row in appListBox
            if (m_restrictedAppListBox.Items.Count > 0)
            {
               // The suggested list has just received rows, so the else branch always finds a row
               // 0 to select.
               m_restrictedAppListBox.Items[0].Selected = true;
               m_restrictedAppListBox.Focus();
            }
            else
               m_suggestedAppListBox.Items[0].Selected = true;
         }
      }

      /// <summary>
      /// Lets the user pick one or more executables and adds each one to the restricted list.
      /// ShowDialog's result is not checked: on cancel FileNames is empty, so the loop does
      /// nothing.
      /// </summary>
      private void Browse_OnClick(object sender, EventArgs e)
      {
         try
         {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = CProgram.LocalStrings["IDS_FILTER_PROGRAMS"] + "|*.exe";
            openFileDialog.Title = CProgram.LocalStrings["IDS_BROWSE_PROGRAMS"];
            if (!Browsed)
            {
               // The first dialog opens in the folder named by the PROGRAMFILES environment
               // variable.
               openFileDialog.InitialDirectory = Environment.GetEnvironmentVariable("PROGRAMFILES");
               s_hasBrowsed = true;
            }
            else
            {
               openFileDialog.RestoreDirectory = true;
            }
            openFileDialog.CheckFileExists = true;
            openFileDialog.Multiselect = true;
            openFileDialog.DereferenceLinks = true;
            openFileDialog.ValidateNames = true;
            openFileDialog.DefaultExt = "exe";
            openFileDialog.ShowDialog();

            if (openFileDialog.FileNames.Length > 0)
            {
               foreach (string appPath in openFileDialog.FileNames)
               {
                  // if appPath exists in the suggested list, remove it 
                  // add it to the config - remove it from the list box
                  // and move it to the restricted list box
                  if (appPathExistsInList(m_suggestedAppListBox, appPath))
                  {
                     m_optionsData.RemoveFromSuggestedAppList(appPath);
                     m_optionsData.AddToRestrictedAppList(appPath);
                     // getItemFromList upper-cases both sides itself, so passing the upper-cased
                     // path finds the same row.
                     removeItemFromAppList(getItemFromList(m_suggestedAppListBox,
                        appPath.ToUpperInvariant()), m_suggestedAppListBox);
                     addItemToAppList(appPath, m_restrictedAppListBox);
                     IsDirty = true;
                  }
                  else if (!appPathExistsInList(m_restrictedAppListBox, appPath))
                  {
                     // if it's in m_optionsData suggested list but not in the
                     // m_suggestedAppListBox we shouldn't double the icon images
                     if (m_optionsData.ExistsInSuggestedAppList(appPath))
                     {
                        // A path can be in the options suggested list without a row, for example
                        // when its file was missing at load and loadAppList skipped it.
                        m_optionsData.RemoveFromSuggestedAppList(appPath);
                        m_optionsData.AddToRestrictedAppList(appPath);
                        addItemToAppList(appPath, m_restrictedAppListBox);
                        IsDirty = true;
                     }
                     else
                     {
                        m_optionsData.AddToRestrictedAppList(appPath);
                        addItemToAppList(appPath, m_restrictedAppListBox);
                        IsDirty = true;
                     }
                  }
                  else //just select the item if it already exists there
                  {
                     // The path is already restricted, so the existing row is only selected and
                     // nothing is marked dirty.
                     ListViewItem item = getItemFromList(m_restrictedAppListBox, appPath);
                     if (item != null)
                        item.Selected = true;
                  }
               }
            }
         }
         catch (Exception exc)
         {
            CLog.writeError(
               "Message = " + exc.Message
                  + "\nStackTrace = " + exc.Message,
               "CPrivacyOptionsContent:private void Browse_OnClick(object sender, EventArgs e))");
         }
      }

      /// <summary>
      /// Scans the rows in order and compares each Tag with appPath using ToUpperInvariant on both
      /// sides. Any exception during the scan is swallowed, and the method then returns false.
      /// </summary>
      private bool appPathExistsInList(ListView list, string appPath)
      {
         bool bRtn = false;

         if (list == null)
         {
            throw new ArgumentNullException("list", "the argument list is null");
         }

         if (appPath == null)
         {
            throw new ArgumentNullException("appPath", "the appPath list is null");
         }

         try
         {
            foreach (ListViewItem item in list.Items)
            {
               if (item != null && item.Tag != null)
               {
                  string itemPath = item.Tag as string;
                  if (itemPath != null && itemPath.ToUpperInvariant() == appPath.ToUpperInvariant())
                  {
                     bRtn = true;
                     break;
                  }
               }
            }
         }
         catch (Exception)
         {
         }

         return bRtn;
      }

      /// <summary>
      /// Uses the same case-insensitive Tag match as appPathExistsInList, but returns the first
      /// matching row, or null when there is no match or the scan throws.
      /// </summary>
      private ListViewItem getItemFromList(ListView list, string appPath)
      {
         ListViewItem item = null;

         if (list == null)
         {
            throw new ArgumentNullException("list", "the argument list is null");
         }

         if (appPath == null)
         {
            throw new ArgumentNullException("appPath", "the appPath list is null");
         }

         try
         {
            foreach (ListViewItem li in list.Items)
            {
               if (li != null && li.Tag != null)
               {
                  string itemPath = li.Tag as string;
                  if (itemPath != null && itemPath.ToUpperInvariant() == appPath.ToUpperInvariant())
                  {
                     item = li;
                     break;
                  }
               }
            }
         }
         catch (Exception)
         {
         }

         return item;
      }

      /// <summary>
      /// Returns true only when the row was in this ListView and has been removed. A row from the
      /// other list is left alone and the method returns false.
      /// </summary>
      private static bool removeItemFromAppList(ListViewItem item, ListView listViewBox)
      {
         if (item == null)
         {
            throw new ArgumentNullException("item", "item parameter is null");
         }
         if (listViewBox == null)
         {
            throw new ArgumentNullException("listViewBox", "listViewBox parameter is null");
         }

         bool bRtn = false;

         try
         {
            if (listViewBox.Items.Contains(item))
            {
               listViewBox.Items.Remove(item);
               bRtn = true;
            }
         }
         catch (Exception exc)
         {
            bRtn = false;
            CLog.writeError(
               "Message = " + exc.Message
                  + "\nStackTrace = " + exc.Message,
               "Removing ListViewItem from RestrictedAppList CPrivacyOptionsContent:private bool removeItemFromAppList(ListViewItem item, ListView listViewBox)");
         }

         return bRtn;
      }

      /// <summary>
      /// The image list is keyed by the full path, and the row's ImageKey and Tag hold that same
      /// path. SmallImageList must already exist (loadAppList creates it); otherwise the access
      /// throws and is logged, and no row is added.
      /// </summary>
      private bool addItemToAppList(string appPath, ListView listViewBox)
      {
         Bitmap bmp = null;
         Icon ico = null;

         if (appPath == null)
         {
            throw new ArgumentNullException("appPath", "item parameter is null");
         }
         if (listViewBox == null)
         {
            throw new ArgumentNullException("listViewBox", "listViewBox parameter is null");
         }

         ListViewItem newItem = null;
         bool bRtn = false;

         try
         {
            ico = ShellIcon.GetSmallIcon(appPath);
            bmp = ico.ToBitmap();
            listViewBox.SmallImageList.Images.Add(appPath, bmp);
            // The image list keeps the bitmap itself until its handle exists, so it is not
            // disposed here.
            bmp = null;

            newItem = new ListViewItem();
            // getAppDescription throws FileNotFoundException for a missing file, so in that case
            // the catch below logs the error and no row is added.
            newItem.Text = getAppDescription(appPath);
            newItem.ImageKey = appPath;
            newItem.Tag = appPath;
            newItem.ToolTipText = appPath.ToLowerInvariant();

            listViewBox.Items.Add(newItem);
            if (listViewBox.Columns != null)
            {
               foreach (ColumnHeader cheader in listViewBox.Columns)
               {
                  // Each column is resized to its content after every add, so the widest
                  // description stays visible.
                  cheader.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
               }
            }
         }
         catch (Exception exc)
         {
            bRtn = false;
            CLog.writeError(
               "Message = " + exc.Message
                  + "\nStackTrace = " + exc.Message,
               "Adding ListViewItem from RestrictedAppList CPrivacyOptionsContent:private bool addItemToAppList(string appPath, ListView listViewBox)");
         }

         // The icon, and a bitmap the image list did not take, are disposed whether the add
         // succeeded or failed.
         if (ico != null)
         {
            // The icon is only the source for the bitmap, so it is released on every path.
            ico.Dispose();
         }

         if (bmp != null)
         {
            bmp.Dispose();
         }

         return bRtn;
      }

      /// <summary>
      /// Get application description from a FileVersionInfo instance.
      /// </summary>
      /// <param name="appPath"></param>
      /// <returns></returns>
      private string getAppDescription(string appPath)
      {
         string ext = "exe";
         string appDescription = null;
         FileVersionInfo fvi = null;

         if (appPath == null)
         {
            throw new ArgumentNullException("appPath", "the argument appPath is null");
         }

         if (!File.Exists(appPath))
         {
            throw new FileNotFoundException("File does not exist", appPath);
         }

         try
         {
            fvi = FileVersionInfo.GetVersionInfo(appPath);
            if (fvi != null)
            {
               if (fvi.FileDescription != null && fvi.FileDescription.Length > 0)
               {
                  appDescription = fvi.FileDescription;
               }
               else
               {
                  // if not use the file name for now
                  appDescription = Path.GetFileName(appPath);

                  // Names of three characters or fewer are kept unchanged. Example: "NOTEPAD.EXE"
                  // has 11 characters; cutting 4 gives "NOTEPAD", then "notepad", then "Notepad".
                  if (appDescription != null && appDescription.Length > ext.Length)
                  {
                     string upperChars = null;

                     // get rid of .exe and trailing period
                     appDescription = appDescription.Substring(0, appDescription.Length - ext.Length - 1);

                     // lower case it
                     appDescription = appDescription.ToLowerInvariant();

                     // upper case the first letter
                     upperChars = appDescription.Substring(0, 1);
                     upperChars = upperChars.ToUpperInvariant();
                     appDescription = upperChars + appDescription.Substring(1, appDescription.Length - 1);
                  }
               }
            }
         }
         catch (Exception exc)
         {
            CLog.writeError(
               "Message = " + exc.Message
                  + "\nStackTrace = " + exc.Message,
               "Getting file description CPrivacyOptionsContent:private string getAppDescription(string appPath)");
         }

         return appDescription;
      }
   }

   /// <summary>
   /// Maps a string ID to localized text held in the string table embedded in this assembly.
   /// </summary>
   internal class IndexedResourceStrings
   {
      /// <summary>
      /// The base name must match the embedded resource's name; otherwise GetString throws
      /// MissingManifestResourceException.
      /// </summary>
      private ResourceManager m_resourceManager =
         new ResourceManager("Evritra.MCP.Core.Options.StringTables.StringTable",
            System.Reflection.Assembly.GetExecutingAssembly());

      /// <summary>
      /// When the current UI culture has no entry for an ID, ResourceManager falls back to the
      /// neutral resources.
      /// </summary>
      public string this[string strID]
      {
         // Lookup uses the current UI culture. ResourceManager returns null for an unknown ID.
         get { return m_resourceManager.GetString(strID, System.Globalization.CultureInfo.CurrentUICulture); }
      }
   }
}

/*
 * Lays out a settings dialog: a fixed navigation column on the left, a panel for the current page,
 * and OK and Cancel below it. AddPage records a page type and a clickable bullet and label whose
 * Tag holds the entry index. SelectItem turns that index into a page, creating it on first use.
 * Pages share one Data object: a page reads it when created and writes it back when left or on OK.
 * OK raises Save only when AlwaysSave is set or some created page is dirty, and a handler can
 * cancel the close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Evritra.TVT.Core.Logging;

namespace Evritra.MCP.Core.NavForm
{
    /// <summary>
    /// A window with a navigation strip at the left, one entry per page, the selected page beside
    /// it, and OK and Cancel at the bottom right. Pages are created from their type the first time
    /// they are selected.
    /// </summary>
    public class NavigationForm : Form
    {
        private DoubleBufferedTableLayoutPanel m_mainLayoutPanel;
        private DoubleBufferedTableLayoutPanel m_navLayoutPanel;
        private Panel m_pagePanel;
        private FlowLayoutPanel m_buttonPanel;
        private Button m_okButton;
        private Button m_cancelButton;

        /// <summary>
        /// These three lists run in parallel, indexed by entry number in the order added.
        /// </summary>
        private List<Type> m_pageTypes = new List<Type>();
        /// <summary>
        /// Holds null until the entry is first selected.
        /// </summary>
        private List<NavigationPage> m_pages = new List<NavigationPage>();
        private List<Label> m_navLabels = new List<Label>();
        /// <summary>
        /// Null until the first SelectItem call.
        /// </summary>
        private NavigationPage m_currentPage;
        private object m_data;
        private bool m_alwaysSave;
        /// <summary>
        /// Read by AddPage when each entry is built.
        /// </summary>
        private Image m_bulletImage;

        /// <summary>
        /// Raised on OK when AlwaysSave is set or a page is dirty; setting Cancel keeps the window
        /// open.
        /// </summary>
        public event EventHandler<CancelEventArgs> Save;

        public NavigationForm()
        {
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// The object handed to each page's ReadSettings and WriteSettings.
        /// </summary>
        public object Data
        {
            get { return this.m_data; }
            set { this.m_data = value; }
        }

        /// <summary>
        /// Raise Save on OK even when no page is dirty.
        /// </summary>
        public bool AlwaysSave
        {
            get { return this.m_alwaysSave; }
            set { this.m_alwaysSave = value; }
        }

        public Button OK
        {
            get { return this.m_okButton; }
        }

        public Button Cancel
        {
            get { return this.m_cancelButton; }
        }

        public Image NavBackgroundImage
        {
            get { return this.m_navLayoutPanel.BackgroundImage; }
            set { this.m_navLayoutPanel.BackgroundImage = value; }
        }

        public Color NavBackColor
        {
            get { return this.m_navLayoutPanel.BackColor; }
            set { this.m_navLayoutPanel.BackColor = value; }
        }

        public Color NavForeColor
        {
            get { return this.m_navLayoutPanel.ForeColor; }
            set { this.m_navLayoutPanel.ForeColor = value; }
        }

        /// <summary>
        /// Shown before the title of each entry added after it is set.
        /// </summary>
        public Image BulletImage
        {
            get { return this.m_bulletImage; }
            set { this.m_bulletImage = value; }
        }

        #endregion

        #region Pages

        /// <summary>
        /// Adds a navigation entry; pageType must derive from NavigationPage and have a
        /// parameterless constructor.
        /// </summary>
        public void AddPage(string title, Type pageType)
        {
            // The count before the add becomes the new entry's index. For example, the third
            // AddPage gets index 2, and the nav panel ends up with RowCount 3.
            int index = this.m_pageTypes.Count;
            this.m_pageTypes.Add(pageType);
            // The null placeholder keeps m_pages aligned with m_pageTypes so SelectItem can index
            // both.
            this.m_pages.Add(null);

            PictureBox bullet = new PictureBox();
            bullet.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            bullet.BackColor = Color.Transparent;
            bullet.Cursor = Cursors.Hand;
            bullet.Image = this.m_bulletImage;
            bullet.Margin = new Padding(0, 2, 4, 7);
            bullet.SizeMode = PictureBoxSizeMode.AutoSize;
            // Both the bullet and the label carry the index, so a click on either selects the same
            // page.
            bullet.Tag = index;
            bullet.Click += new EventHandler(NavEntry_OnClick);

            Label label = new Label();
            label.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            label.AutoSize = true;
            label.BackColor = Color.Transparent;
            label.Cursor = Cursors.Hand;
            label.Margin = new Padding(0, 0, 0, 7);
            // A height of 0 leaves the height unlimited, so long titles wrap at 160 pixels instead
            // of widening the fixed 200-pixel nav column.
            label.MaximumSize = new Size(160, 0);
            label.Text = title;
            label.Tag = index;
            label.Click += new EventHandler(NavEntry_OnClick);
            this.m_navLabels.Add(label);

            this.m_navLayoutPanel.RowCount = index + 1;
            this.m_navLayoutPanel.RowStyles.Add(new RowStyle());
            this.m_navLayoutPanel.Controls.Add(bullet, 0, index);
            this.m_navLayoutPanel.Controls.Add(label, 1, index);
        }

        /// <summary>
        /// Shows the page at index (in the order added): the page being left writes its settings,
        /// and a page shown for the first time is created and reads them.
        /// </summary>
        public void SelectItem(int index)
        {
            // An index outside the added entries makes the list indexer throw.
            NavigationPage page = this.m_pages[index];
            // The null test matters on the first selection. Both values are null then, and without
            // the test they would compare equal and nothing would be shown.
            if (page != null && page == this.m_currentPage)
            {
                return;
            }

            if (this.m_currentPage != null)
            {
                // Settings are written before the next page is shown, so a page created next reads
                // the edits. Pages created earlier do not read them again.
                ExchangeSettings(this.m_currentPage, false);
                this.m_currentPage.Visible = false;
            }

            if (page == null)
            {
                // The cast throws if the type does not derive from NavigationPage. CreateInstance
                // throws if the type has no parameterless constructor.
                page = (NavigationPage)Activator.CreateInstance(this.m_pageTypes[index]);
                page.Location = new Point(0, 0);
                this.m_pagePanel.Controls.Add(page);
                this.m_pages[index] = page;
                // Any failure here is only logged, so the page can appear half-filled.
                ExchangeSettings(page, true);
                // Filling the controls from the data is no change by the user.
                page.IsDirty = false;
            }

            page.Visible = true;
            this.m_currentPage = page;

            // Every label gets a new Font: bold only for the selected entry, regular for the rest.
            for (int i = 0; i < this.m_navLabels.Count; i++)
            {
                this.m_navLabels[i].Font = new Font(this.m_navLayoutPanel.Font,
                    i == index ? FontStyle.Bold : FontStyle.Regular);
            }
        }

        /// <summary>
        /// The page reads or writes its settings; what it throws (no data, or data of another
        /// type) is logged and the page is shown all the same.
        /// </summary>
        private void ExchangeSettings(NavigationPage page, bool read)
        {
            // Every exception is caught so one faulty page cannot stop navigation or OK.
            try
            {
                if (read)
                {
                    page.ReadSettings(this.m_data);
                }
                else
                {
                    page.WriteSettings(this.m_data);
                }
            }
            catch (Exception exc)
            {
                CLog.writeException("Exception exchanging page settings", "NavigationForm.ExchangeSettings", exc, 0L, null, null);
            }
        }

        private bool IsAnyPageDirty()
        {
            // Pages never opened are still null and count as unchanged.
            foreach (NavigationPage page in this.m_pages)
            {
                if (page != null && page.IsDirty)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Event handlers

        private void NavEntry_OnClick(object sender, EventArgs e)
        {
            SelectItem((int)((Control)sender).Tag);
        }

        private void OK_OnClick(object sender, EventArgs e)
        {
            // The visible page writes first, so Data holds its latest edits before any Save
            // handler sees it.
            if (this.m_currentPage != null)
            {
                ExchangeSettings(this.m_currentPage, false);
            }

            if (this.m_alwaysSave || IsAnyPageDirty())
            {
                CancelEventArgs args = new CancelEventArgs();
                // With no handler attached, the dialog simply closes.
                if (Save != null)
                {
                    Save(this, args);
                }
                // A cancelled save leaves every page and its state in place for another try.
                if (args.Cancel)
                {
                    return;
                }
            }
            Close();
        }

        private void Cancel_OnClick(object sender, EventArgs e)
        {
            // Nothing is written here, but pages the user already left have written their edits
            // into Data.
            Close();
        }

        #endregion

        #region Designer generated code

        /// <summary>
        /// The nav column is 200 pixels wide and spans both rows, and the page panel takes the
        /// remaining width. The button panel flows right to left and Cancel is added first, so
        /// Cancel sits at the far right with OK to its left. The nav panel starts with no rows;
        /// AddPage adds one per entry.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_mainLayoutPanel = new DoubleBufferedTableLayoutPanel();
            this.m_navLayoutPanel = new DoubleBufferedTableLayoutPanel();
            this.m_pagePanel = new System.Windows.Forms.Panel();
            this.m_buttonPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_mainLayoutPanel.SuspendLayout();
            this.m_buttonPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_mainLayoutPanel
            // 
            this.m_mainLayoutPanel.ColumnCount = 2;
            this.m_mainLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
            this.m_mainLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_mainLayoutPanel.Controls.Add(this.m_navLayoutPanel, 0, 0);
            this.m_mainLayoutPanel.Controls.Add(this.m_pagePanel, 1, 0);
            this.m_mainLayoutPanel.Controls.Add(this.m_buttonPanel, 1, 1);
            this.m_mainLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_mainLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_mainLayoutPanel.Name = "m_mainLayoutPanel";
            this.m_mainLayoutPanel.RowCount = 2;
            this.m_mainLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_mainLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainLayoutPanel.SetRowSpan(this.m_navLayoutPanel, 2);
            this.m_mainLayoutPanel.TabIndex = 0;
            // 
            // m_navLayoutPanel
            // 
            this.m_navLayoutPanel.ColumnCount = 2;
            this.m_navLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_navLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_navLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_navLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_navLayoutPanel.Name = "m_navLayoutPanel";
            this.m_navLayoutPanel.Padding = new System.Windows.Forms.Padding(14, 35, 14, 14);
            this.m_navLayoutPanel.RowCount = 0;
            this.m_navLayoutPanel.TabIndex = 1;
            // 
            // m_pagePanel
            // 
            this.m_pagePanel.AutoScroll = true;
            this.m_pagePanel.BackColor = System.Drawing.SystemColors.Window;
            this.m_pagePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_pagePanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_pagePanel.Name = "m_pagePanel";
            this.m_pagePanel.TabIndex = 0;
            // 
            // m_buttonPanel
            // 
            this.m_buttonPanel.AutoSize = true;
            this.m_buttonPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_buttonPanel.Controls.Add(this.m_cancelButton);
            this.m_buttonPanel.Controls.Add(this.m_okButton);
            this.m_buttonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_buttonPanel.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.m_buttonPanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_buttonPanel.Name = "m_buttonPanel";
            this.m_buttonPanel.Padding = new System.Windows.Forms.Padding(7);
            this.m_buttonPanel.TabIndex = 2;
            // 
            // m_okButton
            // 
            this.m_okButton.Margin = new System.Windows.Forms.Padding(0, 0, 7, 0);
            this.m_okButton.MinimumSize = new System.Drawing.Size(75, 23);
            this.m_okButton.AutoSize = true;
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.TabIndex = 0;
            this.m_okButton.Text = "OK";
            this.m_okButton.UseVisualStyleBackColor = true;
            this.m_okButton.Click += new System.EventHandler(this.OK_OnClick);
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.Margin = new System.Windows.Forms.Padding(0);
            this.m_cancelButton.MinimumSize = new System.Drawing.Size(75, 23);
            this.m_cancelButton.AutoSize = true;
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.TabIndex = 1;
            this.m_cancelButton.Text = "Cancel";
            this.m_cancelButton.UseVisualStyleBackColor = true;
            this.m_cancelButton.Click += new System.EventHandler(this.Cancel_OnClick);
            // 
            // NavigationForm
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(760, 480);
            this.Controls.Add(this.m_mainLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "NavigationForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.m_buttonPanel.ResumeLayout(false);
            this.m_buttonPanel.PerformLayout();
            this.m_mainLayoutPanel.ResumeLayout(false);
            this.m_mainLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}

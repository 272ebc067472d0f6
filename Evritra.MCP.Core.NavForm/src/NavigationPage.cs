using System.Drawing;
using System.Windows.Forms;

namespace Evritra.MCP.Core.NavForm
{
    /// <summary>
    /// Base of the pages that a NavigationForm shows. The form hands its Data object to
    /// ReadSettings when it loads the page and to WriteSettings when the user leaves the page or
    /// presses OK.
    /// </summary>
    public class NavigationPage : UserControl
    {
        private static Color s_titleColor = Color.FromArgb(0x00, 0x4B, 0x87);
        private bool m_isDirty;

        /// <summary>
        /// Colour of the page titles.
        /// </summary>
        public static Color TitleColor
        {
            get { return s_titleColor; }
        }

        /// <summary>
        /// Set by the page when the user changes a setting; the form saves on OK when a page is
        /// dirty.
        /// </summary>
        public bool IsDirty
        {
            get { return this.m_isDirty; }
            set { this.m_isDirty = value; }
        }

        /// <summary>
        /// Initializes the page's controls from the data object.
        /// </summary>
        public virtual void ReadSettings(object data)
        {
        }

        /// <summary>
        /// Writes the page's settings into the data object.
        /// </summary>
        public virtual void WriteSettings(object data)
        {
        }
    }
}

/*
 * A TableLayoutPanel that paints through an off-screen buffer, which reduces flicker during
 * redraws.
 */
using System.Windows.Forms;

namespace Evritra.MCP.Core.NavForm
{
    public class DoubleBufferedTableLayoutPanel : TableLayoutPanel
    {
        public DoubleBufferedTableLayoutPanel()
        {
            this.DoubleBuffered = true;
        }
    }
}

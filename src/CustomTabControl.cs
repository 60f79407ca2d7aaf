using System.Drawing;
using System.Windows.Forms;

namespace OxyScan300
{
    /// <summary>
    /// A TabControl whose tab strip is not shown: its pages cover the whole control, and the form
    /// switches them in code.
    /// </summary>
    public class CustomTabControl : TabControl
    {
        public override Rectangle DisplayRectangle
        {
            get { return new Rectangle(0, 0, Width, Height); }
        }
    }
}

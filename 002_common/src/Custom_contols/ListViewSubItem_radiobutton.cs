/*
 * Same scheme as the check box sub-item, but it draws a radio button glyph centred in the
 * sub-item's cell. The owner calls drawSubItem to paint it, and assigning Checked affects this
 * sub-item only, shown at the next draw.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace common.Custom_contols {
    //--------------------------------------------------------------
    /// http://www.java2s.com/Code/CSharp/Windows-Form/TogglecheckboxesinaListview.htm
    public class ListViewSubItem_RadioButton : ListViewItem.ListViewSubItem {
        public static int imageWidth = 17;
        public static int imageHeight = 17;

        private bool m_isChecked;

        //--------------------------------------------------------------
        public ListViewSubItem_RadioButton(bool initialState) {
            // Goes through the property setter, which only stores the flag.
            this.Checked = initialState;
        }

        //--------------------------------------------------------------
        public void drawSubItem(Graphics g, Color bgColor) {
            // Sub-item bounds.
            Rectangle subItemRect = this.Bounds;

            // Determine the correct image to draw.
            System.Windows.Forms.VisualStyles.RadioButtonState buttonState;
            buttonState = m_isChecked ? System.Windows.Forms.VisualStyles.RadioButtonState.CheckedNormal : System.Windows.Forms.VisualStyles.RadioButtonState.UncheckedNormal;

            // Coordinates.
            int x = subItemRect.X + (this.Bounds.Width - ListViewSubItem_RadioButton.imageWidth) / 2;
            // Integer division centres the glyph; with Bounds 40 wide and 18 high at 0,0 the glyph
            // lands at 11, 0.
            int y = subItemRect.Y + (this.Bounds.Height - ListViewSubItem_RadioButton.imageHeight) / 2;

            using (SolidBrush bgBrush = new SolidBrush(bgColor))
            {
                // The whole cell is filled with the given colour first, so the glyph is drawn over
                // a fresh background.
                g.FillRectangle(bgBrush, Bounds);
            }
            RadioButtonRenderer.DrawRadioButton(g, new Point(x, y), buttonState);
        }

        //--------------------------------------------------------------
        public bool Checked {
            get { return m_isChecked; }
            set { m_isChecked = value; }
        }
    }
}

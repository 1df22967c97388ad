/*
 * Holds a checked flag for one list view sub-item and paints it as a standard check box glyph,
 * centred in the sub-item's cell over a solid background. The owner calls drawSubItem with its
 * Graphics and the row colour. Setting Checked only stores the value, so the cell shows the change
 * at the next drawSubItem call.
 */
using System.Drawing;
using System.Windows.Forms;

namespace common.Custom_contols {
    //--------------------------------------------------------------    
    /// http://www.java2s.com/Code/CSharp/Windows-Form/TogglecheckboxesinaListview.htm
    public class ListViewSubItem_CheckBox : ListViewItem.ListViewSubItem {
        /// <summary>
        /// These sizes are static, so the glyph size used for centring is shared by every instance.
        /// </summary>
        public static int imageWidth = 17;
        public static int imageHeight = 17;

        private bool m_isChecked;

        //--------------------------------------------------------------
        public ListViewSubItem_CheckBox(bool initialState) {
            m_isChecked = initialState;
        }

        //--------------------------------------------------------------
        public ListViewSubItem_CheckBox(string name, bool initialState) {
            this.Name = name;
            m_isChecked = initialState;
        }

        //--------------------------------------------------------------
        public void drawSubItem(Graphics g, Color bgColor)
        {
            // Sub-item bounds.
            Rectangle subItemRect = this.Bounds;

            // Determine the correct image to draw.
            System.Windows.Forms.VisualStyles.CheckBoxState boxState;
            boxState = m_isChecked ? System.Windows.Forms.VisualStyles.CheckBoxState.CheckedNormal : System.Windows.Forms.VisualStyles.CheckBoxState.UncheckedNormal;

            // Coordinates.
            int x = subItemRect.X + (this.Bounds.Width - ListViewSubItem_CheckBox.imageWidth) / 2;
            // Example: a cell at X 100, Y 20, 60 wide and 20 high gives x = 100 + 43 / 2 = 121 and
            // y = 20 + 3 / 2 = 21 with integer division. A cell narrower than 17 gives a negative
            // offset.
            int y = subItemRect.Y + (this.Bounds.Height - ListViewSubItem_CheckBox.imageHeight) / 2;
            
            // The background is filled first so the glyph does not draw over stale pixels.
            using (SolidBrush bgBrush = new SolidBrush(bgColor))
            {
                g.FillRectangle(bgBrush, Bounds);
            }
            // Draw the check box.
            CheckBoxRenderer.DrawCheckBox(g, new Point(x, y), boxState);
        }

        //--------------------------------------------------------------
        public bool Checked {
            get { return m_isChecked; }
            // Only stores the flag; no repaint is requested here.
            set { m_isChecked = value; }
        }
    }
}

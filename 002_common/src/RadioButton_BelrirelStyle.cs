/*
 * Shows a radio button as a flat, borderless button whose image switches between two resource
 * images with Checked, with the label to the right of the image. Each check change and each mouse
 * down, up, enter and leave resets the text to white on a transparent background.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace common
{
    /// <summary>
    /// Belrirel-style radio button that draws a radial on/off image on the left and
    /// renders the text label to its right.
    /// </summary>
    public class RadioButton_BelrirelStyle : RadioButton
    {
        private IContainer components;

        private Image  checkedImage    = common.Properties.Resources.button_radial_on;
        private Image  uncheckedImage  = common.Properties.Resources.button_radial_off;

        public RadioButton_BelrirelStyle()
        {
            InitializeComponent();

            // Checked starts false, so the unchecked image shows until the state changes.
            updateImage();
        }

        protected override void OnCheckedChanged(System.EventArgs e)
        {
            // The base runs first and raises CheckedChanged; the image then follows the new state.
            base.OnCheckedChanged(e);

            updateImage();

            this.ForeColor = Color.White;
            this.BackColor = Color.Transparent;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            this.ForeColor = Color.White;
            this.BackColor = Color.Transparent;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            this.ForeColor = Color.White;
            this.BackColor = Color.Transparent;
        }

        /// <summary>
        /// No base call, so MouseEnter is not raised by this control; OnMouseLeave below behaves
        /// the same way.
        /// </summary>
        protected override void OnMouseEnter(System.EventArgs eventargs)
        {
            this.ForeColor = Color.White;
            this.BackColor = Color.Transparent;
        }

        protected override void OnMouseLeave(System.EventArgs eventargs)
        {
            this.ForeColor = Color.White;
            this.BackColor = Color.Transparent;
        }

        private void updateImage()
        {
            if (Checked)
            {
                this.Image = checkedImage;
            }
            else
            {
                this.Image = uncheckedImage;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Button appearance with flat style and zero border hides the standard radio circle,
        /// leaving the image and the text.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.Appearance = System.Windows.Forms.Appearance.Button;
            this.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.FlatAppearance.BorderSize = 0;
        }
    }
}

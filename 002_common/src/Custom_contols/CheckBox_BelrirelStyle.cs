/*
 * Draws a check box as a flat, borderless button whose picture switches between a checked and an
 * unchecked resource image. The field initializers load both images before the constructor body
 * runs, so the constructor can pick one at once. After that, OnCheckedChanged calls the same
 * selection method whenever the checked state changes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;

using common.Custom_enums;
using common.Properties;
using Microsoft.Win32;

namespace common.Custom_contols {
    //--------------------------------------------------------------
    public class CheckBox_BelrirelStyle : BelrirelCheckBox {
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Both images are read once per instance at construction; updateImage only changes which
        /// of the two is assigned to Image.
        /// </summary>
        Image checkedImage = Resources.checkBox_checked;
        Image uncheckedImage = Resources.checkBox_unchecked;

        public CheckBox_BelrirelStyle() {
            InitializeComponent();

            //setting control props
            Appearance = System.Windows.Forms.Appearance.Button;
            // Flat style with a border size of zero leaves only the image and text visible, with
            // no button frame around them.
            this.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.FlatAppearance.BorderSize = 0;

            //determines the position of text - and image relative to eachother
            this.TextImageRelation = TextImageRelation.ImageBeforeText;

            //loading proper image
            updateImage();
        }

        //--------------------------------------------------------------
        //which image to choose
        protected override void OnCheckedChanged(EventArgs e) {
            // The base call runs first, so handlers subscribed to CheckedChanged are raised before
            // the picture is swapped.
            base.OnCheckedChanged(e);

            updateImage();
        }

        //--------------------------------------------------------------
        protected void onMouseDown(object sender, MouseEventArgs e) {
            // Pressing turns the text white, and onMouseUp sets it back to black.
            this.ForeColor = Color.White;
        }

        //--------------------------------------------------------------
        protected void onMouseUp(object sender, MouseEventArgs e) {

            this.ForeColor = Color.Black;
        }

        //--------------------------------------------------------------
        private void updateImage() {

            // Picks the picture from the current Checked value; the constructor and
            // OnCheckedChanged both rely on this.
            if (Checked) {
                this.Image = checkedImage;
            } else {
                this.Image = uncheckedImage;
            }
        }

        //--------------------------------------------------------------
        protected override void Dispose(bool disposing) {
            // The container disposed here is the empty one made by InitializeComponent.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //--------------------------------------------------------------
        #region Component Designer generated code

        //--------------------------------------------------------------
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}

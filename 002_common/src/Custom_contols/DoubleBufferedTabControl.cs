using System;
using System.Windows.Forms;
using System.Drawing;
using common.Custom_enums;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using common.Properties;

namespace common.Custom_contols {
    //--------------------------------------------------------------
    public class DoubleBufferedTabControl : TabControl {
        private Bitmap buffer;
        private System.ComponentModel.IContainer components;

        //--------------------------------------------------------------
        public DoubleBufferedTabControl() {
            //disable paint on window message.
            //by doing so stops the windows default drawing messages that conflict with our custom drawing routines.
            this.SetStyle(ControlStyles.UserPaint | 
                          ControlStyles.AllPaintingInWmPaint | 
                          ControlStyles.DoubleBuffer
                          , true);
        }

        //--------------------------------------------------------------
        //Repaint the control on render.  Note: Double Buffering parameter will no longer work!!
        protected override void OnPaint(PaintEventArgs pevent) {
            // UserPaint is turned off so base.OnPaint and DrawToBitmap use the native tab drawing,
            // then turned back on at the end.
            this.SetStyle(ControlStyles.UserPaint, false);

            base.OnPaint(pevent);

            //retrive actual size area
            Rectangle clipRect = pevent.ClipRectangle;
            // Relies on OnResize having created the buffer.
            Graphics g = Graphics.FromImage(buffer); //create a new graphics handle that draws on the buffer.
            g.Clear(SystemColors.Control); //clear the background of the control.
            g.Dispose();

            //draw the control on the buffer
            if (clipRect.Width > 0 && clipRect.Height > 0) { //stops any memory errors
                // Uses the full control width but only the clip height.
                this.DrawToBitmap(buffer, new Rectangle(0, 0, this.Width, clipRect.Height));
            }

            //output the uffered image to the control
            pevent.Graphics.DrawImageUnscaled(buffer, 0, 0);

            //remove this condition to revert back to none double buffered state.
            this.SetStyle(ControlStyles.UserPaint, true);
        }

        //--------------------------------------------------------------
        protected override void OnResize(EventArgs e) {
            base.OnResize(e);

            // A zero width or height would make the Bitmap constructor throw, so each side is kept
            // at least 1.
            if (this.Height == 0)
                this.Height += 1;

            if (this.Width == 0)
                this.Width += 1;

            // A new bitmap is made on every resize; the old one is disposed.
            if (buffer != null)
            {
                buffer.Dispose();
            }
            buffer = new Bitmap(this.Width, this.Height);
        }

        //--------------------------------------------------------------
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        //--------------------------------------------------------------
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
        }
        #endregion
    }
}

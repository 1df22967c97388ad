/*
 * A panel that paints an optional image at its top-left corner and offers helpers for drawing
 * measured text. The background paint step does nothing, and the window is created with an extra
 * extended style bit. OnPaint stores the paint Graphics in a field, sets high-quality rendering
 * options on it and then calls OnDraw. The instance DrawText overloads draw through that stored
 * Graphics, so they work only during a paint pass. Those overloads fill in defaults and forward to
 * the static DrawText, which anyone can call with their own Graphics.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using common.Custom_contols;

//--------------------------------------------------------------
public class DrawingArea_BelrirelStyle : Panel {
    //--------------------------------------------------------------
    #region vars

    //--------------------------------------------------------------
    //set by child
    protected Image img;
    /// <summary>
    /// Holds the Graphics of the paint pass in progress and is reassigned on every OnPaint.
    /// </summary>
    protected Graphics graphics;
    #endregion

    //--------------------------------------------------------------
    #region init:
    //--------------------------------------------------------------
    protected override CreateParams CreateParams {
        get {
            CreateParams cp = base.CreateParams;            
            // Ors the bit 0x20 into the extended style that the base class would use when the
            // window is created.
            cp.ExStyle |= 0x20;         
            return cp;
        }
    }

    //--------------------------------------------------------------
    public DrawingArea_BelrirelStyle(Image image) {
        img = image;
    }

    //--------------------------------------------------------------
    public DrawingArea_BelrirelStyle() {
    }

    //--------------------------------------------------------------
    public void setImage(Image image) {
        // Replaces the image without calling Invalidate, so it shows at the next paint.
        img = image;
    }
    #endregion
    
    //--------------------------------------------------------------
    #region graphics

    //--------------------------------------------------------------
    protected override void OnPaintBackground(PaintEventArgs pevent) { 
    }

    //--------------------------------------------------------------
    protected override void OnPaint(PaintEventArgs e) {
        // Stored before OnDraw so that OnDraw and the DrawText overloads all draw on this paint's
        // surface.
        graphics = e.Graphics;
       
        //make text stand out! 
        graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

        // Smooth image scaling, pixel offset and antialiasing apply to everything drawn through
        // this Graphics during the pass.
        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
        graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

        OnDraw();
    }

    //--------------------------------------------------------------
    protected void OnDraw() { 
        // The image is drawn at its own pixel size from the top-left corner, not stretched to the
        // panel. With no image set, nothing is drawn, and since the background paint does nothing,
        // the area keeps whatever was drawn there before.
        if(img != null){
            //stuff
            Rectangle dest = new Rectangle(0, 0, img.Size.Width, img.Size.Height);
            graphics.DrawImage(img, dest);
        }
    }

    //--------------------------------------------------------------
    protected void DrawText(string text, Point position) {
        // Defaults for the shorter overloads are Microsoft Sans Serif, 8.25 point, regular and
        // black.
        DrawText(graphics, text, "Microsoft Sans Serif", 8.25f, FontStyle.Regular, Brushes.Black, position);
    }

    //--------------------------------------------------------------
    protected void DrawText(string text, Brush color, Point position) {
        DrawText(graphics, text, "Microsoft Sans Serif", 8.25f, FontStyle.Regular, color, position);
    }
    
    //--------------------------------------------------------------
    protected void DrawText(string text, FontStyle style, Point position) {
        DrawText(graphics, text, "Microsoft Sans Serif", 8.25f, style, Brushes.Black, position);
    }

    //--------------------------------------------------------------
    protected void DrawText(string text, FontStyle style, Brush color, Point position) {
        DrawText(graphics, text, "Microsoft Sans Serif", 8.25f, style, color, position);
    }

    //--------------------------------------------------------------
    protected void DrawText(string text, float fontSize, FontStyle style, Brush color, Point position) {
        DrawText(graphics, text, "Microsoft Sans Serif", fontSize, style, color, position);
    }

    //--------------------------------------------------------------
    protected void DrawText(string text, string fontFamily, float fontSize, FontStyle style, Brush color, Point position) {
        DrawText(graphics, text, fontFamily, fontSize, style, color, position);
    }

    //--------------------------------------------------------------
    public static void DrawText(Graphics graphics, string text, string fontFamily, float fontSize, FontStyle style, Brush color, Point position) {
        // A new Font is built on each call and disposed at its end.
        Font f = new Font(fontFamily, fontSize, style);
        SizeF size = graphics.MeasureString(text, f);
        // Rounding up keeps the box at least as large as the measured text; for example, a
        // measured size of 40.3 by 13.1 becomes 41 by 14.
        int width = (int)Math.Ceiling(size.Width);
        int height = (int)Math.Ceiling(size.Height);

        Size s = new Size(width, height);
        Rectangle rect = new Rectangle(position, s);
        
        // The layout rectangle comes from measuring the same string with the same font, so the
        // text fits in the box that starts at position.
        graphics.DrawString(text, f, color, rect);
        // The font is disposed only after drawing, because DrawString needs it.
        f.Dispose();
    }
    #endregion
}

/*
 * Draws one block of text on a WinForms control, optionally over a filled background with rounded
 * corners, and records where the block was drawn. Each appearance setter stores its value and,
 * while AutoRedrawParent is true, invalidates the surface control so that the owner's paint
 * handler calls Paint again. Paint measures the text within the surface width less two side
 * margins and centers the block unless a location is set. It then fills the background and draws
 * the text through PaintString, and saves the bounds for PaintedRectangle. Measure repeats the
 * same measurement so callers can size a layout before painting.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System;
using System.Drawing.Text;

namespace ImageViewer.Painters
{
    public class TextPainter
    {

        private Color backgroundColor;
        private Color foreColor;
        private Control surface;
        private Font font ;
        private string text;
        /// <summary>
        /// By default the text wraps at word breaks and is cut with ellipses when it does not fit
        /// the measured box.
        /// </summary>
        private TextFormatFlags formatFlags = TextFormatFlags.EndEllipsis | TextFormatFlags.PathEllipsis | TextFormatFlags.WordBreak;
        private Point location = Point.Empty;
        private Padding padding = new Padding(0);
        /// <summary>
        /// Every setter below reads this flag; setting it false lets several properties change
        /// without one repaint per change.
        /// </summary>
        private bool autoRedrawParent = true;
        /// <summary>
        /// Holds the bounds of the last Paint call and stays empty until Paint has run once.
        /// </summary>
        private Rectangle rect;

        public bool AutoRedrawParent {
            get { return autoRedrawParent; }
            set { autoRedrawParent = value; }
        }
        public Padding Padding {
            get { return padding; }
            set {
                padding = value;
                if (autoRedrawParent)
                    surface.Invalidate();
            }
        }
        public Point Location {
            get { return location; }
            set {
                location = value;
                if (autoRedrawParent)
                    surface.Invalidate();
            }
        }
        public virtual string Text {
            get { return text; }
            set {
                text = value;
                if (autoRedrawParent)
                    surface.Invalidate();
            }
        }
        public TextFormatFlags FormatFlags {
            get { return formatFlags; }
            set {
                formatFlags = value;
                if (autoRedrawParent)
                    surface.Invalidate();
            }
        }
        public Font Font {
            get { return font; }
            set {
                font = value;
                if (autoRedrawParent)
                    surface.Invalidate();
            }
        }
        public Color BackgroundColor {
            get { return backgroundColor; }
            set {
                backgroundColor = value;
                if (autoRedrawParent)
                    surface.Invalidate();
            }
        }
        public Color ForeColor {
            get { return foreColor; }
            set {
                foreColor = value;
                if (autoRedrawParent)
                    surface.Invalidate();
            }
        }

        public Control Surface { get { return surface; } }

        /// <summary>
        /// Only stores the values, and nothing is measured or drawn yet; every setter, Measure and
        /// Paint dereference the surface given here.
        /// </summary>
        public TextPainter(string text, Font font, Color foreColor, Color backgroundColor, Control surface)
        {
            this.text = text;
            this.font = font;
            this.foreColor = foreColor;
            this.backgroundColor = backgroundColor;
            this.surface = surface;
        }

        public Rectangle PaintedRectangle {
            get { return rect; }
        }

        /// <summary>
        /// The margin is subtracted twice from the surface width, so text on a 200-pixel-wide
        /// surface wraps within 180 pixels.
        /// </summary>
        int lMargin = 10;
        /// <summary>
        /// Returns the size Paint would use for the current text, font and flags, with the same
        /// width limit and the surface height as the height limit.
        /// </summary>
        public Size Measure(Graphics g) {
            int wid = surface.Width - lMargin * 2;
            return TextRenderer.MeasureText(g, text, font, new Size(wid, surface.Height), formatFlags);
        }

        public virtual void Paint(Graphics g)
        {
            int wid = surface.Width - lMargin * 2;
            Size strSize = TextRenderer.MeasureText(g, text, font, new Size(wid, surface.Height), formatFlags);

            Point loc;
            // Point.Empty doubles as the marker for centering, so an explicit location of (0, 0)
            // is centered as well.
            if (location != Point.Empty) {
                loc = location;
            } else {
                // Centers the measured block, so an 80x20 block on a 200x100 surface lands at (60,
                // 40), and Ceiling rounds half-pixel offsets up.
                loc = new Point((int)Math.Ceiling(surface.Width / 2f - strSize.Width / 2f), (int)Math.Ceiling(surface.Size.Height / 2f - strSize.Height / 2f));
            }

            PaintString(text, font, foreColor, backgroundColor, loc, strSize, g, surface.Size);

            rect = new Rectangle(loc.X, loc.Y, strSize.Width, strSize.Height);
        }

        private void PaintString(string str, Font font, Color forecolor, Color background, Point location, Size size, Graphics g, Size surfaceSize)
        {
            // HighQuality smoothing antialiases the curved edges of the background path filled
            // below.
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            // A fully transparent background skips the path, so only the text is drawn.
            if (background.A != 0) {
                Brush brush = new SolidBrush(background);
                // Each corner arc is a quarter of a 10x10 ellipse, which gives a corner radius of
                // 5 pixels.
                Size hollowSize = new Size(10, 10);

                int x = location.X;
                int y = location.Y;
                int width = size.Width;
                int height = size.Height;

                int cX = x + width - hollowSize.Width;
                int cY = y + height - hollowSize.Height;

                int angle = 90;
                Rectangle topLeft = new Rectangle(x, y, hollowSize.Width, hollowSize.Height);
                Rectangle topRight = new Rectangle(cX, y, hollowSize.Width, hollowSize.Height);
                
                Rectangle bottomLeft = new Rectangle(x, cY, hollowSize.Width, hollowSize.Height);
                Rectangle bottomRight = new Rectangle(cX, cY, hollowSize.Width, hollowSize.Height);

                // The path is three stacked figures: a top band made from the two upper arcs, this
                // middle rectangle, and a bottom band made from the two lower arcs. For a 100x40
                // block at (0, 0), cX is 90, cY is 30, the middle rectangle is (0, 5, 100, 30) and
                // each band is 5 pixels tall.
                Rectangle middleRect = new Rectangle(x, y + hollowSize.Height / 2 , width, height - hollowSize.Height);
                
                GraphicsPath background_path = new GraphicsPath();

                // The start angles of 180, 270, 90 and 360 degrees pick the matching quarter of
                // each corner ellipse; arcs in the same figure are joined by straight lines, which
                // form the flat top and bottom edges.
                background_path.AddArc(topLeft, 180, angle);
                background_path.AddArc(topRight, 270, angle);
                background_path.AddRectangle(middleRect);
                background_path.AddArc(bottomLeft, 90, angle);
                background_path.AddArc(bottomRight, 360, angle);
                       
                g.FillPath(brush, background_path);                
                // The path and the brush are GDI+ resources, so both are disposed right after the
                // fill.
                background_path.Dispose();
                brush.Dispose();

            }
            // Draws the field text and format flags, not the str parameter, so both must stay in
            // step with the values Paint measured; the measured bounds wrap and cut the text.
            TextRenderer.DrawText(g, text, font, new Rectangle(location, size), forecolor, formatFlags);
        }
    }
}

/*
 * Draws the 16 by 16 collapse/expand glyph that CheckBoxPanel uses: two stacked chevrons, pointing
 * down when closed and up when open, over an optional hover box.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;


namespace BRASATEC.Forms.Controls
{
    public class CloseGlyphRenderer
    {
        public const int Width  = 16;
        public const int Height = 16;


        /// <summary>
        /// Anti-aliasing is switched on only for this call; the caller's smoothing mode is restored
        /// at the end.
        /// </summary>
        public static void Draw(Graphics g, Point ptLocation, bool bMouseOver, bool bClosed)
        {
            // save previous smoothing mode
            SmoothingMode oldSmoothingMode = g.SmoothingMode;

            // set smoothing properties for good lines
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // hover box
            if ( bMouseOver )
            {
                g.FillRectangle(SystemBrushes.ButtonHighlight, ptLocation.X, ptLocation.Y, Width, Height);
                // The border is one pixel smaller than the fill so it stays inside the 16 by 16
                // area.
                g.DrawRectangle(SystemPens.Highlight,          ptLocation.X, ptLocation.Y, Width - 1, Height - 1);
            }

            // glyph
            using ( Pen solidPen = new Pen(SystemColors.ControlDark, 1.6f) )
            {
                // Closed, at location (0,0): lines from (3,3) and (13,3) meet at (8,8), and the
                // second pair repeats 4 pixels lower, meeting at (8,12).
                if ( bClosed )
                {
                    // v like glyph
                    g.DrawLine(solidPen, ptLocation.X + 3, ptLocation.Y + 3, ptLocation.X + 3 + 5, ptLocation.Y + 3 + 5);
                    g.DrawLine(solidPen, ptLocation.X + 3 + 10, ptLocation.Y + 3, ptLocation.X + 8, ptLocation.Y + 3 + 5);
                    g.DrawLine(solidPen, ptLocation.X + 3, ptLocation.Y + 3 + 4, ptLocation.X + 3 + 5, ptLocation.Y + 3 + 4 + 5);
                    g.DrawLine(solidPen, ptLocation.X + 3 + 10, ptLocation.Y + 3 + 4, ptLocation.X + 8, ptLocation.Y + 3 + 4 + 5);
                }
                else
                {
                    // ^ like glyph
                    g.DrawLine(solidPen, ptLocation.X + 3, ptLocation.Y + 3 + 5, ptLocation.X + 3 + 5, ptLocation.Y + 3);
                    // Open, at location (0,0): lines from (3,8) and (13,8) meet at (8,3), and the
                    // second pair from (3,12) and (13,12) meet at (8,7).
                    g.DrawLine(solidPen, ptLocation.X + 3 + 10, ptLocation.Y + 3 + 5, ptLocation.X + 8, ptLocation.Y + 3);
                    g.DrawLine(solidPen, ptLocation.X + 3, ptLocation.Y + 3 + 9, ptLocation.X + 3 + 5, ptLocation.Y + 3 + 4);
                    g.DrawLine(solidPen, ptLocation.X + 3 + 10, ptLocation.Y + 3 + 9, ptLocation.X + 8, ptLocation.Y + 3 + 4);
                }
            }

            // restore previous smoothing mode
            g.SmoothingMode = oldSmoothingMode;
        }
    }
}

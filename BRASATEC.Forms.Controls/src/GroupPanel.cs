/*
 * Draws a collapsible group panel: OnPaint fills the background, paints a 20-pixel gradient header
 * with the caption, and draws a collapse/expand glyph plus, when HelpRequested has handlers, a
 * help icon. PositionGlyphs computes the two hit rectangles that painting, mouse-down toggling and
 * the hover tooltip in OnMouseMove all share. Collapsing through Closed shrinks the control to the
 * header height, remembers the expanded height in iFullHeight and hides every child; expanding
 * restores both. Height changes made through the Closed or Height setters are reported to
 * HeightChanged as a signed pixel delta.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using BRASATEC.Forms.Properties;

namespace BRASATEC.Forms.Controls
{
	/// <summary>
	/// A group box with a gradient header that can be collapsed and expanded.
	/// </summary>
	public class GroupPanel : GroupBox
	{
		#region Constructor
		/// <summary>
		/// Default constructor.
		/// </summary>
		public GroupPanel()
		{
			// User painting with all painting in WM_PAINT and double buffering lets OnPaint draw
			// everything itself without flicker; ResizeRedraw repaints the whole control after
			// each resize so the full-width header and right-aligned glyph are redrawn.
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.Selectable, true);
			// Goes through the Size property below, so iFullHeight is also set to 200 here.
			Size = new System.Drawing.Size(350, 200);
			// Matches the DefaultValue on the Padding property, so the designer serializes only
			// values that differ from it.
			Padding = new Padding(0, 7, 0, 0);
			BackColor = SystemColors.Window;
			// Glyph rectangles must exist before the first paint or mouse event. After this they
			// are recomputed in OnSizeChanged and when ShowClose changes.
			PositionGlyphs();
			// tip.Active doubles as a flag meaning a tooltip is currently shown; OnMouseMove shows
			// a tip only while it is false and resets it when the pointer is over neither glyph.
			tip.Active = false;
		}
		#endregion

		#region Member Data
		/// <summary>
		/// Height in pixels of the gradient header, and the whole control's height while Closed.
		/// </summary>
		private const int iHeaderHeight = 20;
		private Color colorGradientStart = SystemColors.Control;
		private Color colorGradientEnd = SystemColors.ControlLightLight;
		/// <summary>
		/// Expanded height restored on expand; kept current by the Size setter and by the Height
		/// setter while closed.
		/// </summary>
		private int iFullHeight = 200;
		private bool bShowClose = true;
		private bool bClosed = false;
		private bool bReverseGlyphs = false;
		/// <summary>
		/// Set by OnMouseMove and cleared by OnMouseLeave; OnPaint draws the hover highlight from
		/// it.
		/// </summary>
		private bool bIsMouseOverClose = false;
		private Rectangle rectCloseBounds;
		private Rectangle rectHelpBounds;
		private ToolTip tip = new ToolTip();

		/// <summary>
		/// Receives this panel and the signed change in height, e.g. -180 when a 200-pixel panel
		/// collapses to 20.
		/// </summary>
		public event HeightChangedHandler HeightChanged;
		/// <summary>
		/// Besides notifying, having any handler turns on the help icon, its click test and its
		/// tooltip.
		/// </summary>
		public event HelpEventHandler HelpRequested;
		#endregion

		#region Properties
		[DefaultValue(true)]
		public bool ShowClose
		{
			get
			{
				return bShowClose;
			}
			set
			{
				if (bShowClose != value)
				{
					bShowClose = value;
					// The help bounds depend on ShowClose, so both rectangles are recomputed.
					PositionGlyphs();
					Invalidate();
				}
			}
		}
		[DefaultValue(false)]
		public bool Closed
		{
			get
			{
				return bClosed;
			}
			set
			{
				if (bClosed != value)
				{
					bClosed = value;
					if (value)
					{
						// The current height is read before shrinking so that expanding can
						// restore it.
						iFullHeight = Height;
						base.Height = iHeaderHeight;
						if (HeightChanged != null)
							HeightChanged(this, iHeaderHeight - iFullHeight);
					}
					else
					{
						base.Height = iFullHeight;									
						if (HeightChanged != null)
							HeightChanged(this, iFullHeight - iHeaderHeight);
					}
					// Children are hidden while closed so none can show or take focus inside the
					// header strip.
					foreach (object oControl in Controls)
						((Control)oControl).Visible = !value;

					Invalidate();
				}
			}
		}
		[DefaultValue(false)]
		public bool ReverseGlyphs
		{
			get
			{
				return bReverseGlyphs;
			}
			set
			{
				if (bReverseGlyphs != value)
				{
					bReverseGlyphs = value;
					Invalidate();
				}
			}
		}
		/// <summary>
		/// Gets or sets the height
		/// </summary>
		public new int Height 
		{ 
			get 
			{ 
				return base.Height;
			} 
			set 
			{
				if (value != base.Height) 
				{
					// While collapsed, the value is only stored as the height to restore on
					// expand; the visible height stays at the header height and no event is
					// raised.
					if (Closed) 
					{
						iFullHeight = value;
						return;
					}
					// The old height is kept so the event carries the difference, e.g. 200 to 260
					// raises +60.
					int iHeight = base.Height;
					base.Height = value;
					if (HeightChanged != null)
						HeightChanged(this, value - iHeight);					
				}
			} 
		}
		/// <summary>
		/// Gets or sets the size of the control
		/// </summary>
		[DefaultValue(typeof(System.Drawing.Size), "350,200")]
		public new System.Drawing.Size Size 
		{ 
			get 
			{ 
				return base.Size; 
			} 
			set 
			{ 
				// Unlike Height, this setter raises no HeightChanged, and while closed it leaves
				// iFullHeight unchanged.
				if (base.Size != value)
				{
					base.Size = value;
					if (!Closed)
						iFullHeight = value.Height;
				}
			} 
		}
		/// <summary>
		/// Gets or sets the padding.
		/// </summary>
		[DefaultValue(typeof(Padding), "0,7,0,0")]
		public new Padding Padding 
		{ 
			get 
			{ 
				return base.Padding; 
			} 
			set 
			{ 
				base.Padding = value; 
			} 
		}
		/// <summary>
		/// StartColor and EndColor only store the colour; no repaint is requested, so a change
		/// shows at the next paint.
		/// </summary>
		public Color StartColor
		{
			get 
			{ 
				return colorGradientStart;
			}
			set
			{
				colorGradientStart = value;
			}
		}
		public Color EndColor
		{
			get 
			{ 
				return colorGradientEnd;
			}
			set
			{
				colorGradientEnd = value;
			}
		}
		#endregion

		#region Events
		protected override void OnSizeChanged(EventArgs e)
		{
			// Glyph rectangles are updated before base raises SizeChanged, so handlers of that
			// event already see the new positions.
			PositionGlyphs();
			base.OnSizeChanged (e);
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);

			Graphics g = e.Graphics;

			// first fill entire thing with the background color
			using (SolidBrush brush = new SolidBrush(BackColor))
				g.FillRectangle(brush, ClientRectangle);

			// Draw top
			Rectangle rectHeader = new Rectangle(0, 0, ClientRectangle.Width, iHeaderHeight);
			// In vertical mode the first colour is at the top, so EndColor paints the top edge of
			// the header and StartColor its bottom.
			using (LinearGradientBrush brush = new LinearGradientBrush(rectHeader,
				colorGradientEnd, colorGradientStart,
				LinearGradientMode.Vertical))
				g.FillRectangle(brush, rectHeader);
			
			// write label

			using (StringFormat sf = new StringFormat(StringFormatFlags.NoWrap))
			{
				sf.LineAlignment = StringAlignment.Center;
				sf.Trimming = StringTrimming.EllipsisCharacter;
				g.DrawString( Text, Font, SystemBrushes.ControlText, 
					new RectangleF( 5, 0, ClientRectangle.Width - 5, iHeaderHeight ), sf);
			}

			// if the close button is enabled, draw it
            if (ShowClose)
            {
                var oldSmoothing = g.SmoothingMode;
                g.SmoothingMode = SmoothingMode.AntiAlias;

                if (bIsMouseOverClose)
                {
                    g.FillRectangle(SystemBrushes.ButtonHighlight, rectCloseBounds);
                    // DrawRectangle covers one pixel more than the width and height, so the border
                    // rectangle is shrunk by one to stay inside the filled bounds.
                    Rectangle rectCloseHighlightBorder = rectCloseBounds;
                    rectCloseHighlightBorder.Width--;
                    rectCloseHighlightBorder.Height--;
                    g.DrawRectangle(SystemPens.Highlight, rectCloseHighlightBorder);
                }

                using (Pen pen = new Pen(SystemColors.ControlDark, 1.6f))
                {
                    // Down-pointing chevrons when collapsed and up-pointing ones when expanded;
                    // ReverseGlyphs swaps the two. Each pair of lines meets at x+8, five pixels
                    // below or above its arms.
                    if (Closed ^ ReverseGlyphs)
                    {
                        // draw expand triangles
                        g.DrawLine(pen, rectCloseBounds.Left + 3, rectCloseBounds.Top + 3, rectCloseBounds.Left + 8, rectCloseBounds.Top + 8);
                        g.DrawLine(pen, rectCloseBounds.Left + 13, rectCloseBounds.Top + 3, rectCloseBounds.Left + 8, rectCloseBounds.Top + 8);
                        g.DrawLine(pen, rectCloseBounds.Left + 3, rectCloseBounds.Top + 7, rectCloseBounds.Left + 8, rectCloseBounds.Top + 12);
                        g.DrawLine(pen, rectCloseBounds.Left + 13, rectCloseBounds.Top + 7, rectCloseBounds.Left + 8, rectCloseBounds.Top + 12);
                    }
                    else
                    {
                        // draw collapse triangles
                        g.DrawLine(pen, rectCloseBounds.Left + 3, rectCloseBounds.Top + 8, rectCloseBounds.Left + 8, rectCloseBounds.Top + 3);
                        g.DrawLine(pen, rectCloseBounds.Left + 13, rectCloseBounds.Top + 8, rectCloseBounds.Left + 8, rectCloseBounds.Top + 3);
                        g.DrawLine(pen, rectCloseBounds.Left + 3, rectCloseBounds.Top + 12, rectCloseBounds.Left + 8, rectCloseBounds.Top + 7);
                        g.DrawLine(pen, rectCloseBounds.Left + 13, rectCloseBounds.Top + 12, rectCloseBounds.Left + 8, rectCloseBounds.Top + 7);
                    }
                }
                // The previous smoothing mode is restored so the help icon is drawn with the
                // caller's setting.
                g.SmoothingMode = oldSmoothing;
            }
			// draw help icon
			if (HelpRequested !=null)
			{
				g.DrawIcon(Resources.Help, rectHelpBounds);
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// if they clicked on buttons, process stuff
			if (e.Button == MouseButtons.Left)
			{
				if (ShowClose && rectCloseBounds.Contains(e.Location)) 
				{
					// Toggling Closed resizes the panel, hides or shows the children and raises
					// HeightChanged.
					Closed = !Closed;
				}
				if (HelpRequested != null && rectHelpBounds.Contains(e.Location))
				{
					// Raised with a null sender and the click point in client coordinates.
					HelpRequested(null, new HelpEventArgs(e.Location));
				}
			}
			base.OnMouseDown (e);
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
            // Hover is recorded even when ShowClose is false; painting and the close tooltip still
            // check ShowClose.
            bIsMouseOverClose = rectCloseBounds.Contains(e.Location);
            if (ShowClose && bIsMouseOverClose)
            {
                if (!tip.Active)
                {
                    // The text names the action a click would take, and the tip is anchored at the
                    // glyph's top-right corner.
                    tip.Show(Closed ? "Expand" : "Collapse", this, rectCloseBounds.Right, rectCloseBounds.Top);
                    tip.Active = true;
                }
            }
            else if (HelpRequested != null && rectHelpBounds.Contains(e.Location))
			{
				if (!tip.Active)
				{
                    tip.Show("Help on this topic", this, rectHelpBounds.Right, rectHelpBounds.Top);
					tip.Active = true;
				}
			}
			else
			{
				tip.Hide(this);
				tip.Active = false;
			}

			// Only the close glyph area is repainted, so the hover highlight follows the pointer.
			Invalidate(rectCloseBounds);
			base.OnMouseMove(e);
		}
		protected override void OnMouseLeave(EventArgs e)
		{
			bIsMouseOverClose = false;
			Invalidate(rectCloseBounds);
			base.OnMouseLeave(e);
		}
		#endregion

		#region Utility
		/// <summary>
		/// Sets up the parameters for the glyphs (close and help buttons)
		/// </summary>
		private void PositionGlyphs()
		{
			// set up the close button, then place the help button beside it
			int w = SystemInformation.VerticalScrollBarWidth;
			// Example: with a client width of 350, w of 17 and a glyph width of 16, the close box
			// starts at x = 350 - 16 - 8 - 17 = 309, two pixels below the top, leaving room for a
			// scroll bar.
			rectCloseBounds = new Rectangle(ClientSize.Width - CloseGlyphRenderer.Width - 8 - w, 2, CloseGlyphRenderer.Width, CloseGlyphRenderer.Height);
			// When the parent really shows a vertical scroll bar the reserved gap is given back,
			// moving the box to 8 pixels from the right edge (326 in the example).
			if (Parent != null && Parent is ScrollableControl && (Parent as ScrollableControl).VerticalScroll.Visible)
				rectCloseBounds.Offset(SystemInformation.VerticalScrollBarWidth, 0); // if the parent is a visible scrolling control, move the rect one more SB width over

			// Help sits 24 pixels left of the close button, or takes its place when the close
			// button is off. The ShowClose setter repositions too.
			rectHelpBounds = rectCloseBounds;
			if (bShowClose)
				rectHelpBounds.Offset(-24, 0);		
		}
		#endregion
	}
}

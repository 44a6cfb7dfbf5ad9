/*
 * A GroupBox painted as a header holding a radio button, title text and a collapse/expand glyph,
 * which acts as one of a set of mutually exclusive options among sibling RadioPanels under the
 * same parent. Checking a panel clears every other RadioPanel sibling, raises CheckedChanged and
 * restores its children's saved Enabled states. Unchecking saves each child's Enabled state and
 * then disables it. Closing shrinks the panel to the header height, hides its children and reports
 * the height change through HeightChanged; opening restores the saved full height.
 * RecomputePositions derives every header position from the alignment properties and width, and
 * runs on construction, creation, layout, resize and every invalidation, before painting and mouse
 * hit tests read those positions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.VisualStyles;
using ContentAlignment = System.Windows.Forms.VisualStyles.ContentAlignment;

namespace BRASATEC.Forms.Controls
{
	public class RadioPanel : GroupBox
	{
		/// <summary>
		/// Top-left of the radio glyph; only X is recomputed, so Y stays 3.
		/// </summary>
		private Point ptRadio = new Point(6, 3);
		/// <summary>
		/// Fixed glyph size used for hit tests and spacing; it is not measured from the renderer.
		/// </summary>
		private readonly Size szRadio = new Size(12, 13);
		/// <summary>
		/// For Right and Center text alignment, X is the text's left edge; for Left alignment it is
		/// the right edge, since drawing subtracts iTextWidth.
		/// </summary>
		private Point ptHeaderText = new Point(21, 3);
		/// <summary>
		/// Height the panel shrinks to when closed, and the vertical limit for header-text clicks.
		/// </summary>
		private const int iHeaderHeight = 20;
		/// <summary>
		/// Height restored on opening. The Size and Height setters keep it current while the panel
		/// is open.
		/// </summary>
		private int iFullHeight = 200;
		/// <summary>
		/// Set only in OnCreateControl; it is 0 before that and at least 1 after.
		/// </summary>
		private int iTextWidth;
		/// <summary>
		/// Y and size are fixed; only X is recomputed from CloseGlyphAlignment.
		/// </summary>
		private Rectangle rectCloseBounds = new Rectangle(0, 2, CloseGlyphRenderer.Width, CloseGlyphRenderer.Height);

		/// <summary>
		/// Its Active flag doubles as the marker that the tooltip is currently shown.
		/// </summary>
		private ToolTip tip = new ToolTip();
		private bool bMouseOverRadio;
		private bool bIsMouseOverClose;
		/// <summary>
		/// Keyed by child Name, so children sharing a name share one saved state.
		/// </summary>
		private Dictionary<string, bool> dicChildrenEnabledState = new Dictionary<string, bool>();

		#region Constructor / Destructor

		public RadioPanel()
		{
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.ResizeRedraw, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			this.SetStyle(ControlStyles.Selectable, true);

			this.Size = new Size(350, 200);
			this.Padding = new Padding(0, 7, 0, 0);

			this.BackColor = SystemColors.Window;
			// At this point iTextWidth is still 0, so a centred title starts at half the width
			// until the text is measured.
			this.RecomputePositions();
		}

		protected override void OnCreateControl()
		{
			using (Graphics g = this.CreateGraphics())
			{
				// Convert.ToInt32 rounds the float width, and Math.Max keeps at least 1 pixel.
				this.iTextWidth = Math.Max(1, Convert.ToInt32(g.MeasureString(this.Text, this.Font).Width));
			}
			this.RecomputePositions();

			base.OnCreateControl();
		}

		#endregion

		#region Events

		public event HeightChangedHandler HeightChanged;
		public event EventHandler CheckedChanged;

		[Browsable(true)]
		public new event MouseEventHandler MouseClick 
		{
			add { base.MouseClick += value; }
            remove { base.MouseClick -= value; }
		}

		#endregion

		#region Properties

		[DefaultValue(false)]
		public bool Checked
		{
			get
			{
				return this.bChecked;
			}
			set
			{
				if (this.bChecked != value)
				{
					this.bChecked = value;

					// Un-check others if we are checked.
					if (this.bChecked && (this.Parent != null) && (this.Parent.Controls != null))
					{
						foreach (Control c in this.Parent.Controls)
						{
							RadioPanel rp = c as RadioPanel;
							if ((rp != null) && (rp != this))
							{
								rp.Checked = false;
							}
						}
					}

					if (this.CheckedChanged != null)
					{
						this.CheckedChanged(this, EventArgs.Empty);
					}

					if (value)
					{
						// We are becomming checked - restore child enabled states.
						foreach (Control c in this.Controls)
						{
							// A panel that was never unchecked has no saved entries, so all its
							// children become enabled.
							if (this.dicChildrenEnabledState.ContainsKey(c.Name))
							{
								c.Enabled = this.dicChildrenEnabledState[c.Name];
							}
							else
							{
								c.Enabled = true;
							}
						}
					}
					else
					{
						foreach (Control c in this.Controls)
						{
							// The outer inequality guard stops a repeated false from overwriting
							// saved states with false.
							this.dicChildrenEnabledState[c.Name] = c.Enabled;
							c.Enabled = false;
						}
					}
				}
				// Repaints even when the value did not change.
				this.Invalidate();
			}
		}
		private bool bChecked;

		[DefaultValue(true)]
		public bool ShowClose
		{
			get
			{
				return this.bShowClose;
			}
			set
			{
				if (this.bShowClose != value)
				{
					this.bShowClose = value;
					this.Invalidate();
				}
			}
		}
		private bool bShowClose = true;

		[DefaultValue(false)]
		public bool Closed
		{
			get
			{
				return this.bClosed;
            }
			set
			{
				if (this.bClosed != value)
				{
					this.bClosed = value;
					
					// Make sure we adjust our height appropriately.
					if (value)
					{
						// We are now closing, store our height
						this.iFullHeight = base.Height;
						// Writes base.Height to bypass the new Height setter, so HeightChanged
						// fires once here. Example: a full height of 200 reports -180 on closing
						// and +180 on opening.
						base.Height = iHeaderHeight;
						if (this.HeightChanged != null)
						{
							this.HeightChanged(this, (iHeaderHeight - this.iFullHeight));
						}
                    }
					else
					{
						// We are now opening, restore our previous height.
						base.Height = this.iFullHeight;
						if (this.HeightChanged != null)
						{
							this.HeightChanged(this, (this.iFullHeight - iHeaderHeight));
						}
					}

					// Make sure our child controls are visible/invisible appropriately.
					foreach(Control c in this.Controls)
					{
						// Children are hidden while closed and shown while open.
						c.Visible = (!value);
					}

					this.Invalidate();
					if (this.Parent != null)
					{
						// The parent repaints as well, since the panel's footprint in it changed.
						this.Parent.Invalidate();
					}
				}
			}
		}
		private bool bClosed;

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
					if (this.Closed)
					{
						// While closed, the requested height is only remembered for the next
						// opening; nothing is resized and no event is raised.
						this.iFullHeight = value;
						return;
					}

					int prevValue = base.Height;
					base.Height = value;

					if (this.HeightChanged != null)
					{
						// Reports the signed difference, e.g. 200 to 250 reports +50.
						this.HeightChanged(this, (value - prevValue));
					}
				}
			}
		}

		[DefaultValue(typeof(Size), "350,200")]
		public new Size Size
		{
			get
			{
				return base.Size;
			}
			set
			{
				if (base.Size != value)
				{
					base.Size = value;
					if (!this.Closed)
					{
						// Raises no HeightChanged. While closed, the saved full height is left
						// untouched.
						this.iFullHeight = value.Height;
					}
				}
			}
		}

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
		/// Only used for Center button alignment: width 350 with offset 100 places the glyph at X
		/// 275.
		/// </summary>
		[DefaultValue(100)]
		public int RadioCenterOffset
		{
			get
			{
				return this.iRadioCenterOffset;
			}
			set
			{
				if (this.iRadioCenterOffset != value)
				{
					this.iRadioCenterOffset = value;
					this.Invalidate();
				}
			}
		}
		private int iRadioCenterOffset = 100;

		[DefaultValue(typeof(ContentAlignment), "Left")]		
		public ContentAlignment ButtonAlignment
		{
			get
			{
				return this.enumButtonAlignment;
			}
			set
			{
				if (this.enumButtonAlignment != value)
				{
					this.enumButtonAlignment = value;
					this.Invalidate();
				}
			}
		}
		private ContentAlignment enumButtonAlignment = ContentAlignment.Left;

		[DefaultValue(typeof(ContentAlignment), "Right")]
		public ContentAlignment HeaderTextAlignment
		{
			get
			{
				return this.enumHeaderTextAlignment;
			}
			set
			{
				if (this.enumHeaderTextAlignment != value)
				{
					this.enumHeaderTextAlignment = value;
					this.Invalidate();
				}
			}
		}
		private ContentAlignment enumHeaderTextAlignment = ContentAlignment.Right;

		[DefaultValue(typeof(ContentAlignment), "Right")]
		public ContentAlignment CloseGlyphAlignment
		{
			get
			{
				return this.enumCloseGlyphAlignment;
			}
			set
			{
				if (this.enumCloseGlyphAlignment != value)
				{
					this.enumCloseGlyphAlignment = value;
					this.Invalidate();
				}
			}
		}
		private ContentAlignment enumCloseGlyphAlignment = ContentAlignment.Right;

		[DefaultValue(false)]
		public bool PaintHeader
		{
			get
			{
				return this.bPaintHeader;
			}
			set
			{
				if (this.bPaintHeader != value)
				{
					this.bPaintHeader = value;
					this.Invalidate();
				}
			}
		}
		private bool bPaintHeader = false;

		public Color HeaderStartColor
		{
			get
			{
				return this.crHeaderStart;
			}
			set
			{
				if (this.crHeaderStart != value)
				{
					this.crHeaderStart = value;
					this.Invalidate();
				}
			}
		}
		private Color crHeaderStart = System.Drawing.SystemColors.Control;
		
		public Color HeaderEndColor
		{
			get
			{
				return this.crHeaderEnd;
			}
			set
			{
				if (this.crHeaderEnd != value)
				{
					this.crHeaderEnd = value;
					this.Invalidate();
				}
			}
		}
		private Color crHeaderEnd = System.Drawing.SystemColors.ControlLightLight;

		#endregion

		#region Protected Methods

		protected override void OnLayout(LayoutEventArgs levent)
		{
			this.RecomputePositions();
			base.OnLayout(levent);
		}

		protected override void OnInvalidated(InvalidateEventArgs e)
		{
			// Recomputing on every invalidation makes alignment and offset changes apply to the
			// repaint they trigger.
			this.RecomputePositions();
			base.OnInvalidated(e);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			this.RecomputePositions();
			base.OnSizeChanged(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			// Need to paint our background inself since this control cannot be transparent.
			using (SolidBrush brBack = new SolidBrush(this.BackColor))
			{
				g.FillRectangle(brBack, this.ClientRectangle);
			}

			if (this.PaintHeader)
			{
				// Paint gradient fill for header.
				Rectangle headerRect = new Rectangle(0, 0, this.ClientRectangle.Width, iHeaderHeight);
				// Vertical mode puts the first colour (HeaderEndColor) at the top and
				// HeaderStartColor at the bottom.
				using (LinearGradientBrush brShape = new LinearGradientBrush(headerRect, this.HeaderEndColor, this.HeaderStartColor, LinearGradientMode.Vertical))
				{
					g.FillRectangle(brShape, headerRect);
				}
			}

			// Radio Button
			RadioButtonState btnState = (this.Checked) ? RadioButtonState.CheckedNormal : RadioButtonState.UncheckedNormal;
			if (!this.Enabled)
			{
				btnState = (this.Checked) ? RadioButtonState.CheckedDisabled : RadioButtonState.UncheckedDisabled;
			}
			else if (this.bMouseOverRadio)
			{
				btnState = (this.Checked) ? RadioButtonState.CheckedHot : RadioButtonState.UncheckedHot;
			}
			RadioButtonRenderer.DrawRadioButton(g, this.ptRadio, btnState);

			// Draw our string.
			using (SolidBrush brText = new SolidBrush((this.Enabled) ? this.ForeColor : SystemColors.InactiveCaptionText))
			{
				if (this.HeaderTextAlignment == ContentAlignment.Left)
				{
					// Left alignment ends the text at ptHeaderText.X.
					g.DrawString(this.Text, this.Font, brText, this.ptHeaderText.X - this.iTextWidth, 3);
				}
				else
				{
					g.DrawString(this.Text, this.Font, brText, this.ptHeaderText.X, 3);
				}
			}

			// Draw collapse/expand glyph.
			if (this.ShowClose)
			{
				CloseGlyphRenderer.Draw(g, this.rectCloseBounds.Location, this.bIsMouseOverClose, this.bClosed);
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			// Only the left button toggles, checks or hits text.
			if (e.Button != MouseButtons.Left) { return; }

			// Handle close bounds.
			if (this.ShowClose && this.rectCloseBounds.Contains(e.Location))
			{
				// Toggle
				this.Closed = !this.Closed;
			}

			// Handle bullet bounds.
			Rectangle rectBulletBounds = new Rectangle(this.ptRadio, this.szRadio);
			// This only ever checks; clicking a checked panel does not uncheck it. A click inside
			// both the close bounds and the bullet both toggles and checks.
			if (rectBulletBounds.Contains(e.Location))
			{
				// Checked it
				this.Checked = true;
			}

			//Handle header text.
			if (this.HeaderTextAlignment == ContentAlignment.Right)
            {
				// Header-text clicks count only for Right and Left alignment; centred text has no
				// click area.
				if ((e.Location.Y < iHeaderHeight) && (e.X > this.ptHeaderText.X) && (e.X < (this.ptHeaderText.X + this.iTextWidth)))
				{
					this.Checked = true;
				}
			}

			if (this.HeaderTextAlignment == ContentAlignment.Left)
			{
				if ((e.Location.Y < iHeaderHeight) && (e.X > (this.ptHeaderText.X - this.iTextWidth)) && (e.X < this.ptHeaderText.X))
				{
					this.Checked = true;
                }
			}

			this.Invalidate();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			// Computed even when ShowClose is false, but both the tooltip and the glyph drawing
			// require ShowClose.
			this.bIsMouseOverClose = this.rectCloseBounds.Contains(e.Location);

			if (this.ShowClose && this.bIsMouseOverClose)
			{
				// Shows once per hover; resetting Active on exit lets it show again on the next
				// entry.
				if (!tip.Active)
				{
					this.tip.Show((Closed)? "Expand": "Collapse", this, this.rectCloseBounds.Right, this.rectCloseBounds.Top);
					this.tip.Active = true;
				}
            }
			else
			{
				this.tip.Hide(this);
				this.tip.Active = false;
			}

			Rectangle rectBulletBounds = new Rectangle(this.ptRadio, this.szRadio);
			this.bMouseOverRadio = rectBulletBounds.Contains(e.Location);

			// Repaints on every move so the hot states track the pointer.
			this.Invalidate();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			this.bIsMouseOverClose = false;
			this.bMouseOverRadio = false;
			this.Invalidate();
		}

		#endregion

		#region Private Methods

		private void RecomputePositions()
		{
			// Radio Bullet
            switch (this.ButtonAlignment)
            {
				case ContentAlignment.Left:
					// Alignment values not listed in this switch leave X unchanged.
					this.ptRadio.X = 3;
					break;
				case ContentAlignment.Center:
					this.ptRadio.X = (this.Width / 2) + RadioCenterOffset;
					break;
				case ContentAlignment.Right:
					this.ptRadio.X = this.Width - this.szRadio.Width - 3;
					break;
            }

			switch (this.HeaderTextAlignment)
			{
				case ContentAlignment.Left:
					// Left alignment ends the text 3 pixels left of the glyph.
					this.ptHeaderText.X = this.ptRadio.X - 3;
					break;

				case ContentAlignment.Right:
					// With a left-aligned glyph, the text starts at 3 + 12 + 3 = 18.
					this.ptHeaderText.X = this.ptRadio.X + this.szRadio.Width + 3;
					break;

				case ContentAlignment.Center:
					// Center puts the text in the middle of the header.
					this.ptHeaderText.X = (this.Width - this.iTextWidth) / 2;
					break;

				default:
					// Values outside the enumeration throw here; this runs from the constructor,
					// layout, size and invalidate handlers.
					throw new Exception("Invalid header text alignment.");
			}

			switch (this.CloseGlyphAlignment)
			{
				case ContentAlignment.Left:
					this.rectCloseBounds.X = 3;
					break;

				case ContentAlignment.Center:
					// Places the close glyph 16 pixels past the radio glyph's right edge.
					this.rectCloseBounds.X = ptRadio.X + this.szRadio.Width + 16;
					break;

				case ContentAlignment.Right:
					// Reserves scroll bar width at the right. The offset below removes that
					// reserve only when the parent's vertical scroll bar is visible, giving
					// ClientSize width minus 24.
					this.rectCloseBounds.X = this.ClientSize.Width - 24 - SystemInformation.VerticalScrollBarWidth;
					if ((Parent != null) && (Parent is ScrollableControl) && ((Parent as ScrollableControl).VerticalScroll.Visible))
					{
						this.rectCloseBounds.Offset(SystemInformation.VerticalScrollBarWidth, 0);
					}
					break;
			}
		}
		
		#endregion
	}
}

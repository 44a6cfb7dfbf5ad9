/*
 * A 24-pixel panel that draws a faded restore icon, brightens it with a highlight box and tooltip
 * on hover, and places itself at a corner of its parent. See-through drawing relies on three
 * things: the WS_EX_TRANSPARENT style, an empty background paint, and InvalidateEx, which
 * invalidates the parent under the button with its children. OnParentChanged subscribes to the
 * parent's SizeChanged and, for scrollable parents, Scroll. Both call Relocate, which positions
 * the button from ClipAnchor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace BRASATEC.Forms.Controls
{
	[DefaultEvent("Click")]
	public class RestoreButton : Panel
	{
		private bool bMouseOver;

		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		DefaultValue(typeof(Size), "24,24")]
		public new Size Size
		{
			get
			{
				return base.Size;
			}
		}

		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new Color BackColor
		{
			get
			{
				return base.BackColor;
			}
		}

		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new AnchorStyles Anchor
		{
			// Always reports None and changes nothing in the base; placement comes from ClipAnchor
			// through Relocate instead.
			get
			{
				return AnchorStyles.None;
			}
		}

		/// <summary>
		/// Only the Right and Bottom flags are read. Each selects the parent's right or bottom
		/// edge, and an unset axis goes to 0.
		/// </summary>
		public AnchorStyles ClipAnchor
		{
			get;
			set;
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				cp.ExStyle |= 0x20; // WS_EX_TRANSPARENT
				return cp;
			}
		}

		public RestoreButton()
		{
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.ResizeRedraw, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.Selectable, true);
			this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);

			base.Size = new Size(24, 24);
			base.BackColor = Color.Transparent;
			// Starts inactive because OnMouseMove treats Active as "tooltip already shown".
			this.tip.Active = false;
        }

		/// <summary>
		/// Nothing is painted here, so what the parent drew beneath stays visible.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			if (this.bMouseOver)
			{
				e.Graphics.FillRectangle(SystemBrushes.ButtonHighlight, ClientRectangle);

				Rectangle clipRect = this.ClientRectangle;
				// Shrinks by one pixel so DrawRectangle's right and bottom edges fall inside the
				// control.
				clipRect.Width -= 1;
				clipRect.Height -= 1;
				using (Pen pen = new Pen(Color.FromArgb(50, SystemColors.Highlight)))
					e.Graphics.DrawRectangle(pen, clipRect);
			}

			ColorMatrix mat = new ColorMatrix();
			// Matrix33 scales alpha. A fully opaque pixel is drawn at about half opacity on hover
			// and about 15% otherwise.
			mat.Matrix33 = (this.bMouseOver) ? 0.5f : 0.15f;
			using (ImageAttributes attr = new ImageAttributes())
			using (Bitmap img = Properties.Resources.RestoreDefault.ToBitmap())
			{
				attr.SetColorMatrix(mat, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
				// Drawn at the image's own size from the top-left, not scaled to the control.
				e.Graphics.DrawImage(img, new Rectangle(0, 0, img.Width, img.Height), 0, 0, img.Width, img.Height, GraphicsUnit.Pixel, attr);
			}
		 }

		protected override void OnMouseMove(MouseEventArgs e)
		{
			this.bMouseOver = this.ClientRectangle.Contains(e.Location);
			if (this.bMouseOver)
			{
				if (!this.tip.Active)
				{
					this.tip.Show("Restore Defaults", this, this.ClientRectangle.Right, this.ClientRectangle.Top);
					this.tip.Active = true;
                }
            }
			else
			{
				this.tip.Hide(this);
				this.tip.Active = false;
			}
			// Repainting through the parent keeps the area under the transparent button current.
			this.InvalidateEx();
			base.OnMouseMove(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			this.bMouseOver = false;
			this.tip.Hide(this);
			this.tip.Active = false;
			this.InvalidateEx();
			base.OnMouseLeave(e);
		}

		protected override void OnMove(EventArgs e)
		{
			base.OnMove(e);
			this.InvalidateEx();
		}

		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);

			if (this.Parent != null)
			{
				// Relocation follows the parent's size changes and scrolling.
				this.Parent.SizeChanged += new EventHandler(Parent_SizeChanged);
				if (this.Parent is ScrollableControl)
				{
					(this.Parent as ScrollableControl).Scroll += new ScrollEventHandler(ScrollableParent_Scroll);
				}
			}
		}

		private void Parent_SizeChanged(object sender, EventArgs e)
		{
			this.Relocate();
		}

		private void ScrollableParent_Scroll(object sender, ScrollEventArgs e)
		{
			this.Relocate();
		}

		private void InvalidateEx()
		{
			// Cheap "dirty rect" - get's the parent to repaint if the button moves.
			if (this.Parent == null) { return; }
			// Location and Size are in parent coordinates. Passing true also repaints the button
			// itself.
			Rectangle rect = new Rectangle(this.Location, this.Size);
			this.Parent.Invalidate(rect, true);
		}

		private void Relocate()
		{
			Point newLoc = new System.Drawing.Point(0, 0);
            if ((this.ClipAnchor & AnchorStyles.Right) != 0)
			{
				// Leaves a 1-pixel gap: a parent right edge of 300 and width 24 give X 275.
				newLoc.X = this.Parent.ClientRectangle.Right - this.Width - 1;
            }
			if ((this.ClipAnchor & AnchorStyles.Bottom) != 0)
			{
				newLoc.Y = this.Parent.ClientRectangle.Bottom - this.Height - 1;
            }
			this.Location = newLoc;
            this.InvalidateEx();
        }

		///<summary>Our tooltip</summary>
		private ToolTip tip = new ToolTip();
	}
}

/*
 * A ListBox that draws each item as a radio button glyph followed by its text, and keeps its own
 * checked index apart from the base list box's highlight selection. OnDrawItem paints the glyph
 * and text. It also records the glyph's right edge in iGlyphMargin. OnMouseDown uses that edge:
 * only a left click to the left of it changes the checked index and raises this class's own
 * SelectedIndexChanged. SelectedIndex is overridden to read and write the checked index. DrawMode
 * and SelectionMode are pinned to owner-drawn fixed and single selection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Diagnostics;
using System.ComponentModel;
using System.Data;


namespace BRASATEC.Forms.Controls
{
	public class RadioListBox : ListBox
	{
		#region Variables

		/// <summary>
		/// Index of the checked item, or -1 when none is checked. SelectedIndex returns this value,
		/// not the base selection.
		/// </summary>
		private int iCheckedIndex = -1;
		/// <summary>
		/// Click boundary for checking: 20 until the first item is drawn, then overwritten on each
		/// draw with the item's X + 2 + glyph width.
		/// </summary>
		private int iGlyphMargin = 20;
		/// <summary>
		/// Used to centre item text vertically within its text rectangle.
		/// </summary>
		private StringFormat oAlign;

		#endregion

		#region Constructor / Destructor

		public RadioListBox()
		{
			base.DrawMode = DrawMode.OwnerDrawFixed;
			base.SelectionMode = SelectionMode.One;
			// Item height then need not divide the control height; OnDrawItem clears the leftover
			// strip below the last item itself.
			this.IntegralHeight = false;

			this.oAlign = new StringFormat(StringFormat.GenericDefault);
			this.oAlign.LineAlignment = StringAlignment.Center;

		}

		#endregion

		# region Events

		///<summary>Occurs when SelectedIndex changed</summary>
		public new event EventHandler SelectedIndexChanged;

		#endregion

		#region Properties

		public override int SelectedIndex
		{
			get { return this.iCheckedIndex; }
			set
			{
				// Stored without a range check and without raising SelectedIndexChanged. An index
				// that matches no item leaves every glyph unchecked.
				this.iCheckedIndex = value;
				this.Invalidate();
			}
		}

		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override DrawMode DrawMode
		{
			get
			{
				return base.DrawMode;
			}
			set
			{
				// The incoming value is ignored, so the control always stays owner-drawn fixed.
				base.DrawMode = DrawMode.OwnerDrawFixed;
			}
		}

		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override SelectionMode SelectionMode
		{
			get
			{
				return base.SelectionMode;
			}
			set
			{
				base.SelectionMode = SelectionMode.One;
			}
		}

		#endregion

		#region Protected Methods

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			// An index of -1 is drawn when the list is empty; the whole client area is then
			// cleared to the back colour.
			if (e.Index < 0 || e.Index >= this.Items.Count)
			{
				using (SolidBrush backBrush = new SolidBrush(this.BackColor))
					e.Graphics.FillRectangle(backBrush, this.ClientRectangle);
				return;
            }

			Rectangle clip = e.Bounds;
			if (e.Index == this.Items.Count - 1)
			{
				// Stretches the last item's fill to the bottom of the client area. Example: client
				// height 100 and last item top 60 give a clip height of 40.
				clip.Height = (ClientRectangle.Top + ClientRectangle.Height) - e.Bounds.Top;
			}
			using (SolidBrush backBrush = new SolidBrush(this.BackColor))
				e.Graphics.FillRectangle(backBrush, clip);

			bool isItemSelected = ((e.State & DrawItemState.Selected) == DrawItemState.Selected);
			bool isItemChecked = ((e.Index >= 0) && (e.Index == this.iCheckedIndex));
			RadioButtonState rbs = (isItemChecked) ? RadioButtonState.CheckedNormal : RadioButtonState.UncheckedNormal;
			// Disabled or grayed takes precedence over the hot (selected) look.
			if (((e.State & DrawItemState.Disabled) == DrawItemState.Disabled) || ((e.State & DrawItemState.Grayed) == DrawItemState.Grayed))
			{
				rbs = (isItemChecked) ? RadioButtonState.CheckedDisabled : RadioButtonState.UncheckedDisabled;
			}
			else if (isItemSelected)
			{
				rbs = (isItemChecked) ? RadioButtonState.CheckedHot : RadioButtonState.UncheckedHot;
			}

			Size bulletSize = RadioButtonRenderer.GetGlyphSize(e.Graphics, rbs);
			Point bulletLoc = e.Bounds.Location;
			bulletLoc.X += 1;
			// Centres the glyph vertically; a 20-pixel row and a 13-pixel glyph give an offset of
			// 3 (integer division).
			bulletLoc.Y += ((e.Bounds.Height - bulletSize.Height) / 2);
			RadioButtonRenderer.DrawRadioButton(e.Graphics, bulletLoc, rbs);
			// Same left edge as rectText below, so clicks on the glyph and the 2-pixel gap check
			// the item, while clicks on the text only select it.
			this.iGlyphMargin = e.Bounds.X + 2 + bulletSize.Width;

			SolidBrush foreBrush = new SolidBrush(this.ForeColor);
			Brush txtBrush = foreBrush;
			if (isItemSelected)
			{
				txtBrush = SystemBrushes.HighlightText;
			}
			// Gray text overrides the highlight text colour.
			if (((e.State & DrawItemState.Disabled) == DrawItemState.Disabled) || ((e.State & DrawItemState.Grayed) == DrawItemState.Grayed))
			{
				txtBrush = SystemBrushes.GrayText;
			}


			Rectangle rectText = new Rectangle(e.Bounds.X + 2 + bulletSize.Width, e.Bounds.Y, e.Bounds.Width - bulletSize.Width, e.Bounds.Height);
			if (isItemSelected)
			{
				e.Graphics.FillRectangle(SystemBrushes.Highlight, rectText);
			}
			string txt = this.Items[e.Index].ToString();
			if (!String.IsNullOrEmpty(this.DisplayMember))
			{
				// With a DisplayMember set, the item's member of that name is shown, whatever the
				// item type.
				txt = this.GetItemText(this.Items[e.Index]);
			}
			e.Graphics.DrawString(txt, e.Font, txtBrush, rectText, oAlign);
			foreBrush.Dispose();

			e.DrawFocusRectangle();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				int index = this.IndexFromPoint(e.Location);
				// IndexFromPoint returns -1 when the point is on no item.
				if ((index != -1) && (e.X < this.iGlyphMargin))
				{
					this.SelectedIndex = index;
					// Raised even when the clicked item was already checked.
					this.OnSelectedIndexChanged(EventArgs.Empty);
				}
			}
			base.OnMouseDown(e);
		}

		/// <summary>
		/// Handlers attached through this class's event are raised only from here, on glyph clicks.
		/// The base ListBox's own selection changes go to its hidden event.
		/// </summary>
		protected new virtual void OnSelectedIndexChanged(EventArgs e)
		{
			if (this.SelectedIndexChanged != null)
			{
				this.SelectedIndexChanged(this, e);
			}
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			try
			{
				base.OnHandleDestroyed(e);
			}
			catch (IndexOutOfRangeException)
			{
				// The exception is swallowed after being written to the trace output.
				System.Diagnostics.Trace.WriteLine("IndexOutOfRangeException in RadioListBox.OnHandleDestroyed");
			}
		}

		#endregion

	}
}

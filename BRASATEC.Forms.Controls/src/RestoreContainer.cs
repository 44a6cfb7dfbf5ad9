/*
 * A horizontal SplitContainer with a fixed 1-pixel splitter and a fixed bottom panel that hosts a
 * RestoreButton and exposes its Click as RestoreClicked. The hidden layout properties ignore
 * incoming values, except SplitterDistance, so the arrangement set in the constructor is kept.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace BRASATEC.Forms.Controls
{
	[DefaultEvent("RestoreClicked")]
	public class RestoreContainer : SplitContainer
	{
		private RestoreButton restoreButton;

		public event EventHandler RestoreClicked
		{
			// Handlers go straight to the button's Click, which the constructor always creates.
			add { restoreButton.Click += value; }
			remove { restoreButton.Click -= value; }
		}

		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new bool IsSplitterFixed
		{
			get	{ return base.IsSplitterFixed; }
			// Any assigned value is replaced, keeping the splitter fixed; FixedPanel, Orientation
			// and SplitterWidth below do the same.
			set	{ base.IsSplitterFixed = true; }
		}

		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new FixedPanel FixedPanel
		{
			get	{ return base.FixedPanel; }
			set	{ base.FixedPanel = FixedPanel.Panel2; }
		}

		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new Orientation Orientation
		{
			get	{ return base.Orientation; }
			set	{ base.Orientation = Orientation.Horizontal; }
		}

		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new int SplitterDistance
		{
			get	{ return base.SplitterDistance; }
			set	{ base.SplitterDistance = value; }
		}

		[Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new int SplitterWidth
		{
			get	{ return base.SplitterWidth; }
			set	{ base.SplitterWidth = 1; }
		}

		public RestoreContainer()
		{
			// RestoreButton
			this.restoreButton = new RestoreButton();
			// With ClipAnchor None, Relocate keeps the button at the top-left of Panel2.
			this.restoreButton.ClipAnchor = AnchorStyles.None;
			this.restoreButton.Location = new System.Drawing.Point(0, 0);
			this.restoreButton.Margin = new Padding(0);
			this.restoreButton.Name = "restoreButton";
			this.restoreButton.TabIndex = 0;

			// SplitContainer
			base.IsSplitterFixed = true;
			// Panel2 keeps its height when the container resizes, so only Panel1 grows or shrinks.
			base.FixedPanel = FixedPanel.Panel2;
			base.Orientation = Orientation.Horizontal;
			this.Size = new Size(500, 500);
			base.SplitterDistance = 474;
			// With height 500, distance 474 and this 1-pixel splitter, Panel2 is 25 pixels high,
			// enough for the 24-pixel button.
			base.SplitterWidth = 1;
			this.Panel1.BackColor = SystemColors.Window;
			this.Panel2.BackColor = SystemColors.Window;
			this.Panel2.Controls.Add(this.restoreButton);
		}
	}
}

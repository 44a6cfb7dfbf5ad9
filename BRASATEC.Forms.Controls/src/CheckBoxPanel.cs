/*
 * A group box whose header holds a check box, a caption and an optional collapse glyph drawn by
 * CloseGlyphRenderer. Checking or unchecking the box sets Enabled on every child control. Closing
 * shrinks the panel to its 20-pixel header, hides the children and remembers the full height for
 * reopening. Every layout, invalidate and resize runs RecomputePositions, which places the check
 * box first and then the caption and glyph, so painting and the mouse hit-tests always use the
 * same coordinates. Height changes made through Height or Closed are reported as signed deltas
 * through HeightChanged, which lets a container shift the controls below.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

using BRASATEC.Forms.Controls;

using ContentAlignment = System.Windows.Forms.VisualStyles.ContentAlignment;


namespace BRASATEC.Forms.Controls
{
    public class CheckBoxPanel : GroupBox
    {
        /// <summary>
        /// Raised only by the Height and Closed setters declared here, with the new height minus
        /// the old. Size changes and base-class height changes do not raise it.
        /// </summary>
        public event HeightChangedHandler HeightChanged;

        /// <summary>
        /// Re-exposed so it appears in the designer; handlers are attached straight to the base
        /// event.
        /// </summary>
        [Browsable(true)]
        public new event MouseEventHandler MouseClick
        {
            add    { base.MouseClick += value; }
            remove { base.MouseClick -= value; }
        }

        public event EventHandler CheckedChanged;


        /// <summary>
        /// Top-left of the check box glyph and of its hit rectangle. Only X is moved by
        /// RecomputePositions; Y stays 3.
        /// </summary>
        private Point ptCheckBox          = new Point(6, 3);
        /// <summary>
        /// Hit-test size of the check box, also used to space the caption and the centered glyph
        /// after it.
        /// </summary>
        private readonly Size szCheckBox  = new Size(12, 13);
        /// <summary>
        /// Anchor for the caption: its left edge for Right and Center alignment, and its right edge
        /// for Left alignment, where painting and hit-testing subtract iTextWidth. Only X is
        /// recomputed; the text is always drawn at y 3.
        /// </summary>
        private Point ptHeaderText        = new Point(21, 3);

        /// <summary>
        /// Height of the header strip and of the whole panel while closed; caption clicks count
        /// only above it.
        /// </summary>
        private const int iHeaderHeight   = 20;
        /// <summary>
        /// Caption width in pixels, at least 1 once measured in OnCreateControl and 0 before that.
        /// Nothing else in the class updates it.
        /// </summary>
        private int iTextWidth;

        /// <summary>
        /// Height restored on reopening. It is captured when closing, and updated by Size while
        /// open or by Height while closed.
        /// </summary>
        private int iFullHeight           = 200;

        bool bMouseOverCheckBox           = false;

        /// <summary>
        /// X comes from RecomputePositions; Y stays 2, and the size matches the renderer's 16 by 16
        /// glyph.
        /// </summary>
        private Rectangle rectCloseBounds = new Rectangle(0, 2, CloseGlyphRenderer.Width, CloseGlyphRenderer.Height);
        private bool bIsMouseOverClose    = false;
        /// <summary>
        /// tip.Active doubles as the flag that the tooltip is already showing, so it is shown only
        /// once per hover.
        /// </summary>
        private ToolTip tip               = new ToolTip();

        private bool bShowClose           = true;

        private bool bChecked             = false;
        private bool bClosed              = false;

        /// <summary>
        /// Pixels added to half the width when ButtonAlignment is Center.
        /// </summary>
        private int iCheckBoxCenterOffset = 100;

        private ContentAlignment enumButtonAlignment   = ContentAlignment.Left;
        private ContentAlignment enumHeaderTextAlignment  = ContentAlignment.Right;
        private ContentAlignment enumCloseGlyphAlignment  = ContentAlignment.Right;

        private bool bPaintHeader                      = false;

        private Color crHeaderStart = SystemColors.Control;
        private Color crHeaderEnd = SystemColors.ControlLightLight;


        [DefaultValue(false)]
        public bool Checked
        {
            get { return bChecked; }
            set
            {
                // CheckedChanged fires only on a real change, but the loop below runs on every
                // set, so assigning the same value still re-applies Enabled to every child.
                if ( bChecked != value )
                {
                    bChecked = value;

                    if ( CheckedChanged != null )
                    {
                        CheckedChanged(this, EventArgs.Empty);
                    }

                }
                foreach ( object obj in Controls )
                {
                    ((Control) obj).Enabled = value;
                }

                // Invalidate also re-runs RecomputePositions through OnInvalidated.
                Invalidate();
            }
        }

        [DefaultValue(true)]
        public bool ShowClose
        {
            get { return bShowClose; }
            set
            {
                if ( bShowClose != value )
                {
                    bShowClose = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(false)]
        public bool Closed
        {
            get { return bClosed; }
            set
            {
                if ( bClosed != value )
                {
                    bClosed = value;

                    // Example: closing a panel open at 200 stores 200, sets the height to 20 and
                    // reports -180; reopening restores 200 and reports +180.
                    if ( value )
                    {
                        iFullHeight = base.Height;
                        base.Height = iHeaderHeight;

                        if ( HeightChanged != null )
                        {
                            HeightChanged(this, (iHeaderHeight - iFullHeight));
                        }
                    }
                    else
                    {
                        base.Height = iFullHeight;

                        if ( HeightChanged != null )
                        {
                            HeightChanged(this, (iFullHeight - iHeaderHeight));
                        }
                    }

                    // Children are hidden while closed, so only the header stays interactive.
                    foreach ( object obj in Controls )
                    {
                        ((Control) obj).Visible = (value == false);
                    }

                    Invalidate();

                    // The parent is repainted too, because the area the panel covers has shrunk or
                    // grown.
                    if ( Parent != null )
                    {
                        Parent.Invalidate();
                    }
                }
            }
        }

        public new int Height
        {
            get { return base.Height; }
            set
            {
                if ( value != base.Height )
                {
                    // While closed, the requested height is only kept for the next reopen; the
                    // visible height stays at the header and no event fires.
                    if ( Closed )
                    {
                        iFullHeight = value;
                        return;
                    }
                    int iOldHeight = base.Height;

                    base.Height    = value;

                    if ( HeightChanged != null ) 
                    { 
                        HeightChanged(this, (value - iOldHeight)); 
                    }
                }
            }
        }

        [DefaultValue(typeof(Size), "350,200")]
        public new Size Size
        {
            get { return base.Size; }
            set
            {
                if ( base.Size != value )
                {
                    base.Size = value;
                    // Resizing a closed panel leaves the remembered full height alone, so
                    // reopening still uses the height from before closing.
                    if ( !Closed )
                    {
                        iFullHeight = value.Height;
                    }
                }
            }              
        }

        [DefaultValue(typeof(Padding), "0,7,0,0")]
        public new Padding Padding
        {
            get { return base.Padding;  }
            set { base.Padding = value; }
        }

        [DefaultValue(100)]
        public int CheckBoxCenterOffset
        {
            get { return iCheckBoxCenterOffset; }
            set
            {
                if ( iCheckBoxCenterOffset != value )
                {
                    iCheckBoxCenterOffset = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(typeof(System.Windows.Forms.VisualStyles.ContentAlignment), "Left")]
        public ContentAlignment ButtonAlignment
        {
            get { return enumButtonAlignment; }
            set
            {
                if ( enumButtonAlignment != value )
                {
                    enumButtonAlignment = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(typeof(System.Windows.Forms.VisualStyles.ContentAlignment), "Right")]
        public ContentAlignment HeaderTextAlignment
        {
            get { return enumHeaderTextAlignment; }
            set
            {
                if ( enumHeaderTextAlignment != value )
                {
                    enumHeaderTextAlignment = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(typeof(System.Windows.Forms.VisualStyles.ContentAlignment), "Right")]
        public ContentAlignment CloseGlyphAlignment
        {
            get { return enumCloseGlyphAlignment; }
            set
            {
                if ( enumCloseGlyphAlignment != value )
                {
                    enumCloseGlyphAlignment = value;
                    Invalidate();
                }
            }
        }

        [DefaultValue(false)]
        public bool PaintHeader
        {
            get { return bPaintHeader; }
            set
            {
                if ( bPaintHeader != value )
                {
                    bPaintHeader = value;
                    Invalidate();
                }
            }
        }

        public Color HeaderStartColor
        {
            get { return crHeaderStart; }
            set
            {
                if ( crHeaderStart != value )
                {
                    crHeaderStart = value;
                    Invalidate();
                }
            }
        }

        public Color HeaderEndColor
        {
            get { return crHeaderEnd; }
            set
            {
                if ( crHeaderEnd != value )
                {
                    crHeaderEnd = value;
                    Invalidate();
                }
            }
        }


        public CheckBoxPanel()
        {
            // UserPaint with double buffering means OnPaint draws the whole control, background
            // included.
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.Selectable, true);

            // This is the Size declared here, so iFullHeight is also set to 200.
            Size    = new Size(350, 200);
            Padding = new Padding(0, 7, 0, 0);

            BackColor = SystemColors.Window;

            RecomputePositions();
        }


        protected override void OnCreateControl()
        {
            using ( Graphics g = CreateGraphics() )
            {
                // Measured here because a Graphics for the control is available at this point.
                iTextWidth = Math.Max(1, Convert.ToInt32(g.MeasureString(Text, Font).Width));
            }

            RecomputePositions();
            base.OnCreateControl();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            RecomputePositions();
            base.OnLayout(levent);
        }

        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            RecomputePositions();
            base.OnInvalidated(e);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            RecomputePositions();
            base.OnSizeChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Whatever base.OnPaint draws is covered by the full background fill below, so no
            // group box frame remains.
            base.OnPaint(e);

            Graphics g = e.Graphics;

            // paint panel background
            using ( SolidBrush backBrush = new SolidBrush(BackColor) )
            {
                g.FillRectangle(backBrush, ClientRectangle);
            }

            if (PaintHeader)
            {
                // paint header with linear gradient
                Rectangle paintRect = new Rectangle (0, 0, ClientRectangle.Width, iHeaderHeight);
                using ( LinearGradientBrush backBrush = new LinearGradientBrush(paintRect, 
                                                                                HeaderEndColor, HeaderStartColor, 
                                                                                LinearGradientMode.Vertical) )
                {
                    g.FillRectangle(backBrush, paintRect);
                }
            }

            // paint checkbox
            CheckBoxState state = (Checked ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal);

            // Disabled takes precedence; the hot state applies only while the control is enabled.
            if ( !Enabled )
            {
                state = (Checked ? CheckBoxState.CheckedDisabled : CheckBoxState.UncheckedDisabled);
            }
            else if ( bMouseOverCheckBox )
            {
                state = (Checked ? CheckBoxState.CheckedHot : CheckBoxState.UncheckedHot);
            }

            CheckBoxRenderer.DrawCheckBox(g, ptCheckBox, state);

            // paint header text
            using ( SolidBrush textBrush = new SolidBrush(Enabled ? ForeColor : SystemColors.InactiveCaptionText) )
            {
                // Left alignment draws the text so that it ends at ptHeaderText.X; Right and
                // Center start it there.
                if (HeaderTextAlignment == ContentAlignment.Left)
                {
                    g.DrawString(Text, Font, textBrush, ptHeaderText.X - iTextWidth, 3);
                }
                else
                {
                    g.DrawString(Text, Font, textBrush, ptHeaderText.X, 3);
                }
            }

            // paint close glyph
            if ( ShowClose )
            {
                // The glyph shows the down chevron while closed and the up chevron while open.
                CloseGlyphRenderer.Draw(g, rectCloseBounds.Location, bIsMouseOverClose, bClosed);
            }
        }        

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Only respond to left clicks for check box and toggle glyph
            if ( e.Button != MouseButtons.Left )
            {
                return;
            }

            // check for collapse/expand click
            if ( ShowClose && rectCloseBounds.Contains(e.Location) )
            {
                // The glyph, check box and caption tests are independent, so one click can trigger
                // more than one of them.
                Closed = !Closed;
            }


            Rectangle rectCheckBox = new Rectangle(ptCheckBox, szCheckBox);


            // check for checkbox click
            if ( rectCheckBox.Contains(e.Location) )
            {
                Checked = !Checked;
            }

            // check for text click
            if (HeaderTextAlignment == ContentAlignment.Right)
            {
                // A caption click only checks and never unchecks, and Center alignment has no
                // caption hit area. Example: with the check box at x 3, the caption spans x 18 to
                // 18 plus iTextWidth, exclusive, for y under 20.
                if (e.Location.Y < iHeaderHeight && e.X > ptHeaderText.X && e.X < ptHeaderText.X + iTextWidth)
                    Checked = true;
            }
            else if (HeaderTextAlignment == ContentAlignment.Left)
            {
                if (e.Location.Y < iHeaderHeight && e.X > ptHeaderText.X - iTextWidth && e.X < ptHeaderText.X)
                    Checked = true;
            }


            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Check mouse over close
            bIsMouseOverClose = rectCloseBounds.Contains(e.Location);

            // The hover flag is set even with ShowClose off, but painting ignores it then. The
            // tooltip names the action a click would perform.
            if ( ShowClose && bIsMouseOverClose )
            {
                if ( !tip.Active )
                {
                    tip.Show((Closed ? "Expand" : "Collapse"), this,
                             rectCloseBounds.Right, rectCloseBounds.Top);

                    tip.Active = true;
                }
            }
            else
            {
                // Leaving the glyph hides the tooltip and clears Active, so the next hover shows
                // it again.
                tip.Hide(this);
                tip.Active = false;
            }


            Rectangle rectCheckBox = new Rectangle(ptCheckBox, szCheckBox);

            // Check mouse over check box
            bMouseOverCheckBox = rectCheckBox.Contains(e.Location);

            // Every mouse move repaints, and that also recomputes the positions.
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            // Mouse is outside clickable area
            bIsMouseOverClose  = false;
            // Clearing both flags removes the hot check box and the glyph highlight on the next
            // paint.
            bMouseOverCheckBox = false;

            Invalidate();
        }


        /// <summary>
        /// The check box is placed first because the Left and Right caption and the Center glyph
        /// positions depend on its X. Example at width 350 with Center and offset 100: check box at
        /// 275, a Right caption at 290, a Center glyph at 303.
        /// </summary>
        private void RecomputePositions()
        {
            // check box
            switch ( ButtonAlignment )
            {
                // Alignments outside these three cases keep the previous X.
                case ContentAlignment.Left:
                    ptCheckBox.X = 3;
                    break;
                case ContentAlignment.Center:
                    ptCheckBox.X = (Width / 2) + CheckBoxCenterOffset;
                    break;
                case ContentAlignment.Right:
                    ptCheckBox.X = Width - szCheckBox.Width - 3;
                    break;
            }

            // header text
            switch ( HeaderTextAlignment )
            {
                case ContentAlignment.Left:
                    // The caption's right edge sits 3 pixels before the check box.
                    ptHeaderText.X = ptCheckBox.X - 3;
                    break;
                case ContentAlignment.Right:
                    ptHeaderText.X = ptCheckBox.X + szCheckBox.Width + 3;
                    break;
                case ContentAlignment.Center:
                    // Center puts the text in the middle of the header.
                    ptHeaderText.X = (Width - iTextWidth) / 2;
                    break;
                default:
                    // Values outside the enumeration throw on every layout, invalidate and
                    // resize.
                    throw new Exception("Invalid header text alignment.");
            }
            
            // close button
            switch ( CloseGlyphAlignment )
            {
                case ContentAlignment.Left:
                    rectCloseBounds.X = 3;
                    break;
                case ContentAlignment.Center:
                    rectCloseBounds.X = ptCheckBox.X + szCheckBox.Width + 16;
                    break;
                case ContentAlignment.Right:
                    // The width of a vertical scroll bar is reserved here, then given back when
                    // the parent's vertical scroll bar is visible. Example at client width 350:
                    // 326 minus that width, or 326 while the parent scrolls.
                    rectCloseBounds.X = ClientSize.Width - 8 - CloseGlyphRenderer.Width - SystemInformation.VerticalScrollBarWidth;

                    if ( Parent != null &&
                         Parent is ScrollableControl && (Parent as ScrollableControl).VerticalScroll.Visible )
                    {
                        rectCloseBounds.Offset(SystemInformation.VerticalScrollBarWidth, 0);
                    }

                    break;
            }            
        }

    }
}

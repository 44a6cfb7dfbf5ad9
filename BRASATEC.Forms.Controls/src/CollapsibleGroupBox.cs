/*
 * A group box whose caption area holds a plus/minus toggle that collapses it to a 20-pixel strip
 * and expands it again. Collapsing records the full size, shrinks only the height and hides every
 * child. Expanding restores the recorded size and shows the children again. Each change raises
 * CollapseBoxClickedEvent with the new state. The Size declared here keeps the recorded size in
 * step with resizes made while expanded, and OnPaint draws the frame, caption and toggle itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

using BRASATEC.Forms.Controls;


namespace BRASATEC.Forms.Controls
{
    public class CollapsibleGroupBox : GroupBox
    {
        /// <summary>
        /// Raised after every change of IsCollapsed, whether from a click or from code, with true
        /// meaning collapsed.
        /// </summary>
        public delegate void CollapseBoxClickedEventHandler(object sender, bool bCollapsed);
        public event CollapseBoxClickedEventHandler CollapseBoxClickedEvent;

        // exposing MouseClick as public so consumers of library can track user input
        [Browsable(true)]
        public new event MouseEventHandler MouseClick
        {
            add    { base.MouseClick += value; }
            remove { base.MouseClick -= value; }
        }

        private readonly int iCollapsedHeight     = 20;
        /// <summary>
        /// Hit area and image bounds of the toggle: 11 by 11 at (8,2), fixed whatever the width.
        /// </summary>
        private readonly Rectangle rectToggle     = new Rectangle(8, 2, 11, 11);

        private bool bCollapsed                   = false;
        private bool bDrawBox                     = true;

        /// <summary>
        /// Recorded through the Size declared here while expanded, and on collapsing.
        /// </summary>
        private Size sizeFull                     = Size.Empty;

        private System.ComponentModel.IContainer components;


        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public int FullHeight
        {
            get { return sizeFull.Height; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public int CollapsedHeight
        {
            get { return iCollapsedHeight; }
        }


        /// <summary>
        /// Whether the box frame is drawn around the contents; the caption and toggle always are.
        /// </summary>
        [DefaultValue(true)]
        public bool DrawBox
        {
            get { return bDrawBox; }
            set { bDrawBox = value; Invalidate(); }
        }

        [DefaultValue(false)]
        public bool IsCollapsed
        {
            get { return bCollapsed; }
            set
            {
                if ( value != bCollapsed )
                {
                    bCollapsed = value;

                    if ( value == false )
                    {
                        // Expanding can only follow a collapse, which recorded sizeFull, so
                        // Size.Empty is never restored here. Going through the Size declared here
                        // records the same size again.
                        Size = sizeFull;
                    }
                    else
                    {
                        // Collapsing saves the current size, then sets only Height, so the width
                        // is kept.
                        sizeFull = base.Size;
                        // Height is the base property, so the Size declared here is not called and
                        // sizeFull keeps the expanded size.
                        Height = iCollapsedHeight;
                    }

                    foreach ( object obj in Controls )
                    {
                        ((Control) obj).Visible = (value == false);
                    }

                    Invalidate();


                    if ( CollapseBoxClickedEvent != null )
                    {
                        CollapseBoxClickedEvent(this, bCollapsed);
                    }                        
                }
            }
        }

        public new Size Size
        {
            get { return base.Size; }
            set
            {
                // While collapsed, the base size still changes, but sizeFull is kept for the next
                // expand.
                if ( !bCollapsed )
                {
                    sizeFull = value;
                }

                base.Size = value;
            }
        }


        public CollapsibleGroupBox()
        {
            InitializeComponent();
        }


        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Any mouse button on the toggle flips the state. base.OnMouseUp is skipped then, so
            // MouseUp handlers do not see toggle clicks.
            if ( rectToggle.Contains(e.Location) )
            {
                IsCollapsed = !IsCollapsed;
            }
            else
            {
                base.OnMouseUp(e);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // base.OnPaint is not called, so everything shown is drawn by this method.
            Graphics g = e.Graphics;

            // The frame is drawn 6 pixels lower so the caption at y 0 sits across its top edge.
            Rectangle boxRect = new Rectangle(ClientRectangle.X, ClientRectangle.Y + 6, ClientRectangle.Width, ClientRectangle.Height - 6);            

            if ( DrawBox )
            {
                GroupBoxRenderer.DrawGroupBox(g, boxRect,
                                              (Enabled ? GroupBoxState.Normal : GroupBoxState.Disabled));
            }

            // measure text
            int iTextX = boxRect.X + rectToggle.Width + 10;
            // The caption starts 10 pixels past the toggle width: at x 21 when the client
            // rectangle starts at 0.
            int iTextWidth = Math.Max(1, Convert.ToInt32(g.MeasureString(Text, Font).Width));

            // create background around text to overlap groupbox
            using ( SolidBrush backBrush = new SolidBrush(BackColor) )
            {
                // A 2-pixel strip of back color along the frame's top edge erases the border line
                // behind the caption.
                g.FillRectangle(backBrush, iTextX, boxRect.Y, iTextWidth + 1, 2);
            }

            // draw text
            using ( SolidBrush textBrush = new SolidBrush(ForeColor) )
            {
                g.DrawString(Text, Font, textBrush, iTextX, 0);
            }


            if ( IsCollapsed )
            {
                g.DrawImage(Properties.Resources.plus, rectToggle);
            }
            else
            {
                g.DrawImage(Properties.Resources.minus, rectToggle);
            }
        }


        protected override void Dispose(bool disposing)
        {
            // Disposes the designer component container when there is one, then the base group
            // box.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CollapsibleGroupBox));
            SuspendLayout();

            Name = "CollapsibleGroupBox";
            ResumeLayout(false);
        }
    }
}

/*
 * A checked list box that draws its own rows and can lock items by index. OnItemCheck pins each
 * index listed in DisabledItems to its current check state. OnDrawItem draws those rows greyed
 * with a disabled glyph. The owner-draw mode set in the constructor is what routes drawing through
 * OnDrawItem.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

using BRASATEC.Forms.Controls;


namespace BRASATEC.Forms.Controls
{
    public class CheckedListBox : System.Windows.Forms.CheckedListBox
    {
        /// <summary>
        /// Holds positions, not item references, so inserting or removing items shifts which
        /// entries are locked.
        /// </summary>
        private int[] aiDisabledItems = new int[0];


        /// <summary>
        /// Hidden from the Properties window and from designer code, so it can only be set from
        /// code.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public int[] DisabledItems
        {
            get { return aiDisabledItems; }
            set
            {
                aiDisabledItems = value;
                Invalidate();
            }
        }


        public CheckedListBox()
        {
            CheckOnClick = true;
            DrawMode     = DrawMode.OwnerDrawFixed;
        }


        protected override void OnItemCheck(ItemCheckEventArgs ice)
        {
            if ( DisabledItems.Contains(ice.Index) )
            {
                // Copying CurrentValue into NewValue cancels the toggle before base.OnItemCheck
                // raises ItemCheck, so handlers see no change.
                ice.NewValue = ice.CurrentValue;
            }

            base.OnItemCheck(ice);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if ( Items.Count == 0 &&
                 DesignMode          )
            {
                // At design time, an empty list shows the control's Name as a placeholder.
                e.Graphics.DrawString(Name, e.Font, SystemBrushes.WindowText, e.Bounds);

                base.OnDrawItem(e);
                return;
            }

            // An empty list is drawn with index -1; there is no entry to draw.
            if ( e.Index < 0 )
            {
                return;
            }

            string sItem    = Items[e.Index].ToString();

            bool bIsDisabled = DisabledItems.Contains(e.Index);
            bool bSelected  = ((e.State & DrawItemState.Selected) == DrawItemState.Selected);
            bool bChecked   = GetItemChecked(e.Index);


            Brush foreBrush = SystemBrushes.WindowText;

            if ( bSelected )
            {
                foreBrush = SystemBrushes.HighlightText;
            }


            if ( bIsDisabled ||
                 !Enabled      )
            {
                foreBrush = SystemBrushes.GrayText;
            }


            using ( SolidBrush backBrush = new SolidBrush(BackColor) )
            {
                e.Graphics.FillRectangle(backBrush, e.Bounds);
            }

            CheckBoxState state = (bChecked ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal);

            if ( bIsDisabled )
            {
                // A disabled item always shows the unchecked disabled glyph, even when it is
                // checked.
                state = CheckBoxState.UncheckedDisabled;
            }            

            Size  glyphSize = CheckBoxRenderer.GetGlyphSize(e.Graphics, state);
            Point ptLoc     = e.Bounds.Location;

            ptLoc.X += 1;
            // The glyph is centered vertically in the row and inset 1 pixel from the left.
            ptLoc.Y += ((e.Bounds.Height - glyphSize.Height) / 2);

            CheckBoxRenderer.DrawCheckBox(e.Graphics, ptLoc, state);

            if ( bSelected )
            {
                Rectangle rect = e.Bounds;

                // The selection highlight starts 2 pixels past the glyph, where the text also
                // begins.
                rect.X += (glyphSize.Width + 2);
                e.Graphics.FillRectangle(SystemBrushes.Highlight, rect);
            }
            
            e.Graphics.DrawString(sItem, e .Font, foreBrush,
                                  e.Bounds.Left + glyphSize.Width + 2, 
                                  e.Bounds.Top                            );
        }        
    }
}

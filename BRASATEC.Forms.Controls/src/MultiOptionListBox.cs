using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace BRASATEC.Forms.Controls
{
	/// <summary>
	/// A derived ListBox that allows mixed Radio and Checkbox (multi-levels) items.
	/// </summary>
	public class MultiOptionListBox : CheckedListBox
	{
		#region Public Members
		/// <summary>
		/// Determines how items are drawn.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override DrawMode DrawMode
		{
			get
			{
				return base.DrawMode;
			}
			set
			{
				// OnDrawItem needs fixed owner-draw. Any other value throws, including from the
				// designer.
				if (value != DrawMode.OwnerDrawFixed)
				{
					throw new Exception("Invalid value for DrawMode property");
				}
				base.DrawMode = value;
			}
		}
		/// <summary>
		/// Determines how many items can be selected at once.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override SelectionMode SelectionMode
		{
			get
			{
				return base.SelectionMode;
			}
			set
			{
				// The check logic assumes a single selection. Any other mode throws.
				if (value != SelectionMode.One)
				{
					throw new Exception("Invalid value for SelectionMode property");
				}
				base.SelectionMode = value;
			}
		}
		/// <summary>
		/// Gets or sets if the sub-item category levels will automatically be checked when the group item is selected.
		/// </summary>
		[DefaultValue(true)]
		public bool CheckSubItemsAutomatically { get; set; }
		#endregion
		#region Data
		/// <summary>
		/// Maps a radio item's list position to the caller's variable index. Its categories are the
		/// next NumCategories items.
		/// </summary>
		protected class VarInfo
		{
			public int ListIndex { get; set; }
			public int VariableIndex { get; set; }
			public int NumCategories { get; set; }
			public VarInfo() { }
		}
		protected List<VarInfo> lstVarInfo = new List<VarInfo>();
		protected enum ItemType { Radio, Checkbox }

		private StringFormat oAlign;
		private bool bResettingOtherChecks;
		/// <summary>
		/// Above zero while checks are changed internally. SelectionChanged is raised only at zero.
		/// </summary>
		private int iDepthCount;
		private const int ItemHeightPadding = 3;
		/// <summary>
		/// Each item's text begins with one of these tags. GetItemType reads the tag and OnDrawItem
		/// strips it. Text with neither tag throws in GetItemType.
		/// </summary>
		private const string RadioTag = "(o)";
		private const string CheckTag = "[x]";
		#endregion
		#region Constructor
		/// <summary>
		/// Default constructor.
		/// </summary>
		public MultiOptionListBox()
			: base()
		{
			// make sure these are set correctly for our code
			this.DrawMode = DrawMode.OwnerDrawFixed;
			this.SelectionMode = SelectionMode.One;

			// additional properties
			this.ItemHeight = this.FontHeight + ItemHeightPadding;
			this.IntegralHeight = false;		// we need the full area highlighted on selection.
			this.CheckOnClick = true;			// radio buttons should have this false, but we want this behavior on clicking the item too
			this.CheckSubItemsAutomatically = true;

			oAlign = new StringFormat(StringFormat.GenericDefault);
			oAlign.LineAlignment = StringAlignment.Center;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Adds a program-identified variable to the list.  These must be added in the same order they will appear in the 
		/// selected variable form.  Radio buttons in the list represent the variable, check boxes represent indented categories.
		/// </summary>
		/// <param name="iVarIdx">The program-identified variable index.</param>
		/// <param name="strLabel">The descriptive label for this variable.</param>
		/// <param name="astrCategories">Descriptive text for each indendted category of this variable.</param>
		public void AddVariable(int iVarIdx, string strLabel, params string[] astrCategories)
		{
			// add the label with its radio tag
			int iListIdx = this.Items.Add(RadioTag + strLabel);

			// add each of the categories
			foreach (string strCat in astrCategories)
				Items.Add(CheckTag + strCat);

			// store the program-dependant values (var and category index)			
			VarInfo Info = new VarInfo();
			// This is the index Items.Add returned. It stays valid only while items change through
			// AddVariable and Clear alone.
			Info.ListIndex = iListIdx;
			Info.VariableIndex = iVarIdx;
			Info.NumCategories = astrCategories.Length;
			lstVarInfo.Add(Info);
		}

		/// <summary>
		/// Clears everything from the list.
		/// </summary>
		public new void Clear()
		{
			// Both are cleared together so stored list indexes never point at other items.
			Items.Clear();
			lstVarInfo.Clear();
		}

		/// <summary>
		/// Selects a variable from the list.
		/// </summary>
		/// <param name="iVarIdx">The user program program-identified variable index to select</param>
		/// <param name="abSelectedCategories">Booleans for each category to select or unselect.</param>
		public void SetSelectedVariable(int iVarIdx, params bool[] abSelectedCategories)
		{
			// Variable indexes should be unique, since Single throws when more than one matches.
			var query = from i in lstVarInfo where i.VariableIndex == iVarIdx select i;
			if (query.Count() == 0)
				return;

			// find the right members
			VarInfo Info = query.Single();

			// do checks without worrying about extra events, then invoke event once at the end
			iDepthCount++;

			// invoke the changing of the selected event by checking the variable's radiobox
			// this will automatically call the check-uncheck events unless categories are included
			SetItemChecked(Info.ListIndex, true);

			// Array entries map in order onto the items after the radio. Categories past the
			// array's end keep their state.
			if (abSelectedCategories != null)
			{
				// set all specified categories, and uncheck unspecified
				for (int i = 0; i < abSelectedCategories.Length; i++)
					SetItemChecked(Info.ListIndex + i + 1, abSelectedCategories[i]);
			}

			// Restores the depth so later changes raise SelectionChanged again.
			iDepthCount--;
		}

		/// <summary>
		/// Selects a variable from the list, and check all subcategories if desired.
		/// </summary>
		/// <param name="iVarIdx">The user program program-identified variable index to select</param>
		/// <param name="bCheckSubItems">Check or uncheck all subcategories of the selected variable.</param>
		public void SetSelectedVariable(int iVarIdx, bool bCheckSubItems)
		{
			var query = from i in lstVarInfo where i.VariableIndex == iVarIdx select i;
			if (query.Count() == 0)
				return;

			// find the right members
			VarInfo Info = query.Single();

			// do checks without worrying about extra events, then invoke event once at the end
			iDepthCount++;

			// invoke the changing of the selected event by checking the variable's radiobox
			// this will automatically call the check-uncheck events unless categories are included
			SetItemChecked(Info.ListIndex, true);

			// check or uncheck all categories
			for (int i = 0; i < Info.NumCategories; i++)
				SetItemChecked(Info.ListIndex + i + 1, bCheckSubItems);

			iDepthCount--;
		}

		/// <summary>
		/// Gets the program-identified variable and it's categories.
		/// </summary>
		/// <param name="iVarIdx">The user program program-identified variable index to get.</param>
		/// <param name="abSelectedCategories">Booleans for each category.</param>
		public void GetSelectedVariable(ref int iVarIdx, ref bool[] abSelectedCategories)
		{
			// Stays -1 if nothing is checked. Single below then throws because no entry has that
			// index.
			int iIdx = -1;

			// find out which variable is selected
			for (int i = 0; i < Items.Count; i++)
			{
				// The first checked item is a radio, because checking a category also checks its
				// radio in OnItemCheck.
				if (GetItemChecked(i))
				{
					iIdx = i;
					break;
				}
			}

			// find the structure that contains this item's information
			VarInfo Info = lstVarInfo.Where(i => i.ListIndex == iIdx).Single();

			// assign the values
			iVarIdx = Info.VariableIndex;
			// Replaces the caller's array with one sized to this variable's categories.
			abSelectedCategories = new bool[Info.NumCategories];
			for (int i = 0; i < Info.NumCategories; i++)
				abSelectedCategories[i] = GetItemChecked(iIdx + i + 1);
		}

		#endregion

		#region Protected virtual members
		protected override void OnDrawItem(System.Windows.Forms.DrawItemEventArgs e)
		{
			// if the index is out of range, just draw background and exit
			if (e.Index < 0 || e.Index > Items.Count - 1)
			{
				// Index -1 occurs for an empty list, so the whole client area is cleared.
				using (SolidBrush brushBack = new SolidBrush(this.BackColor))
					e.Graphics.FillRectangle(brushBack, this.ClientRectangle);
				return;
			}

			// if this item is the last one, draw rest of area
			Rectangle rectItem = e.Bounds;
			// The last item is stretched to the bottom so no strip below the items is left
			// undrawn.
			if (e.Index == Items.Count - 1)
				rectItem.Height = this.ClientRectangle.Top + this.ClientRectangle.Height - e.Bounds.Top; 

			using (SolidBrush brushBack = new SolidBrush(this.BackColor))
				e.Graphics.FillRectangle(brushBack, rectItem);

			// draw highlight if needed
			bool bIsSel = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
			if (bIsSel)
				e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);

			// create text brush depending on state
			Brush brushText = bIsSel ? SystemBrushes.HighlightText : SystemBrushes.WindowText;
			if ((e.State & DrawItemState.Disabled) == DrawItemState.Disabled ||
				(e.State & DrawItemState.Grayed) == DrawItemState.Grayed)
				brushText = SystemBrushes.GrayText;

			// Check state comes from the list itself, not from e.State.
			string strText; bool bIsChecked = GetItemChecked(e.Index);

			// if a data source is being used, access through the data source
			if (!String.IsNullOrEmpty(DisplayMember))
				strText = GetItemText(Items[e.Index]);
			else
				strText = Items[e.Index].ToString();

			// set up intitial values and drawer objects depending on item type
			Size glyphSize;
			Point ptOrigin;
			Rectangle rectText;
			if (GetItemType(e.Index) == ItemType.Radio)
			{
				RadioButtonState rdState = bIsChecked ? RadioButtonState.CheckedNormal : RadioButtonState.UncheckedNormal;
				if ((e.State & DrawItemState.Disabled) == DrawItemState.Disabled ||
					(e.State & DrawItemState.Grayed) == DrawItemState.Grayed)
					rdState = bIsChecked ? RadioButtonState.CheckedDisabled : RadioButtonState.UncheckedDisabled;

				glyphSize = RadioButtonRenderer.GetGlyphSize(e.Graphics, rdState);
				
				ptOrigin = e.Bounds.Location;
				// Radios sit 4 pixels in and check boxes 20, so categories appear indented under
				// their variable. For example, item height 16 with a 13-pixel glyph gives a
				// 1-pixel top offset.
				ptOrigin.X += 4;
				ptOrigin.Y += (e.Bounds.Height - glyphSize.Height) / 2;
				RadioButtonRenderer.DrawRadioButton(e.Graphics, ptOrigin, rdState);

				// cut the ID tag off the string
				strText = strText.Substring(RadioTag.Length);
			}
			else
			{
				CheckBoxState cbState = bIsChecked ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal;
				if ((e.State & DrawItemState.Disabled) == DrawItemState.Disabled ||
					(e.State & DrawItemState.Grayed) == DrawItemState.Grayed)
					cbState = bIsChecked ? CheckBoxState.CheckedDisabled : CheckBoxState.UncheckedDisabled;

				glyphSize = CheckBoxRenderer.GetGlyphSize(e.Graphics, cbState);
				
				ptOrigin = e.Bounds.Location;
				ptOrigin.X += 20;
				ptOrigin.Y += (e.Bounds.Height - glyphSize.Height) / 2;
				CheckBoxRenderer.DrawCheckBox(e.Graphics, ptOrigin, cbState);

				// cut the ID tag off the string
				strText = strText.Substring(CheckTag.Length);
			}

			// draw text
			rectText = new Rectangle(ptOrigin.X + glyphSize.Width + ItemHeightPadding, e.Bounds.Y, e.Bounds.Width - glyphSize.Width, e.Bounds.Height);
			// The text starts three pixels after the glyph.
			e.Graphics.DrawString(strText, e.Font, brushText, rectText, oAlign);

			// finish
			e.DrawFocusRectangle();
		}

		/// <summary>
		/// Enforces one checked radio. Checking a radio clears every other variable and its
		/// categories, and checking a category checks its radio. Nested SetItemChecked calls
		/// re-enter here, and bResettingOtherChecks makes them return at once.
		/// </summary>
		protected override void OnItemCheck(System.Windows.Forms.ItemCheckEventArgs ice)
		{
			// Subscribers to ItemCheck see the values before the adjustments below.
			base.OnItemCheck(ice);

			// if we are resetting the other radio buttons, just return
			if (bResettingOtherChecks)
				return;

			// we are now in a separate depth for the event queue
			iDepthCount++;

			// if this is a radio button, check all categories, if category, check the radio
			if (GetItemType(ice.Index) == ItemType.Radio)
			{
				// if the user is unchecking the selected radio button, then recheck it
				if (ice.NewValue == CheckState.Unchecked && ice.CurrentValue == CheckState.Checked)
					ice.NewValue = CheckState.Checked;

				// disable normal events and update items
				bResettingOtherChecks = true;

				// uncheck all radio items except for this item
				for (int i = 0; i < Items.Count; i++)
				{
					// During ItemCheck, GetItemChecked still returns the old state. Categories are
					// therefore auto-checked only when this radio goes from unchecked to checked.
					if (i == ice.Index)
					{
						// if we are checking all the categories with radio
						if (CheckSubItemsAutomatically && !GetItemChecked(i))
						{
							// check all the categories
							for (int j = i + 1; j < Items.Count && GetItemType(j) == ItemType.Checkbox; j++)
								SetItemChecked(j, true);
						}
					}
					else if (GetItemType(i) == ItemType.Radio)
					{
						// uncheck for all other items
						SetItemChecked(i, false);
						// Categories of the other variables are cleared too, so only the selected
						// variable keeps checks.
						for (int j = i + 1; j < Items.Count && GetItemType(j) == ItemType.Checkbox; j++)
							SetItemChecked(j, false);
					}
				}

				// re-enable events
				bResettingOtherChecks = false;
			}
			else if (GetItemType(ice.Index) == ItemType.Checkbox && ice.NewValue == CheckState.Checked)
			{
				// select the radio item above this category
				int i = ice.Index - 1;

				// loop to find the next radio item above
				while (i >= 0 && GetItemType(i) == ItemType.Checkbox)
					i--;

				// AddVariable always adds a radio before its categories, so the loop stops on a
				// radio. Checking it re-enters here and clears the other variables.
				SetItemChecked(i, true);
			}

			// selection callback event queue depth
			iDepthCount--;
		}

		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);

			// Suppressed while checks change internally, so one user action raises at most one
			// event.
			if (iDepthCount == 0 && SelectionChanged != null)
				SelectionChanged(this, EventArgs.Empty);
		}
		#endregion

		#region Item type enumeration
		/// <summary>
		/// Gets the type of item to be displayed in the list.
		/// </summary>
		/// <param name="iIdx">The list index of the item.</param>
		/// <returns>Whether the item is a radio button or a check box.</returns>
		protected ItemType GetItemType(int iIdx)
		{
			string strText = Items[iIdx].ToString();
			if (strText.StartsWith(RadioTag))
				return MultiOptionListBox.ItemType.Radio;
			else if (strText.StartsWith(CheckTag))
				return MultiOptionListBox.ItemType.Checkbox;
			else
				throw new Exception("Invalid item type");		// the item carries neither the radio nor the checkbox tag
		}		
		#endregion Item type enumeration

		#region Events
		public event EventHandler SelectionChanged;
		#endregion Events
	}
}

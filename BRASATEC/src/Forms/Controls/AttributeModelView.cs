/*
 * A user control that shows and edits an attribute model: attributes in one grid, the current
 * attribute's levels in a second grid, and attribute interactions in a list below. Initialize must
 * run first, because every loader and handler reads the model it stores. Edits in either grid are
 * written straight back to the model through the CellValueChanged handlers. Reloads instead refill
 * the grids from the model while the loading flag is raised, so those handlers do not echo the
 * values back. Moving the current cell in the attribute grid reloads the level grid for that row.
 * Bulk coding changes and interaction dialogs edit the model first and then rebuild the affected
 * views.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using BRASATEC;
using BRASATEC.Data;
using BRASATEC.Data.Conjoint;
using BRASATEC.Forms;
using BRASATEC.Data.Properties;

namespace BRASATEC.Forms.Controls
{
	public partial class AttributeModelView: UserControl
	{
		/// <summary>
		/// Model being displayed; null until Initialize or RefreshDisplay supplies one.
		/// </summary>
		private IAttributeModel AttributeModel;
		/// <summary>
		/// True while the loaders fill the grids, so the CellValueChanged handlers skip writing
		/// those values back into the model.
		/// </summary>
		private bool bLoading;

		[DefaultValue("true")]
		public bool ShowCodingMethods
		{
			get { return this.colCoding.Visible; }
			set { this.colCoding.Visible = value; }
		}

		[DefaultValue("true")]
		public bool ShowRankOrders
		{
			get { return this.colOrder.Visible; }
			set { this.colOrder.Visible = value; }
		}

		[DefaultValue("true")]
		public bool ShowInteractions
		{
			// Hiding collapses the whole lower panel, interaction toolbar included.
			get { return !this.splitContainerAttInt.Panel2Collapsed; }
			set { this.splitContainerAttInt.Panel2Collapsed = !value; }
		}

		[DefaultValue("false")]
		public bool ReadOnly
		{
			// Only the attribute grid follows this flag; the level grid stays editable.
			get { return this.gridAttributes.ReadOnly; }
			set { this.gridAttributes.ReadOnly = value; }
		}

		/// <summary>
		/// Splitter distance saved when the interaction panel is hidden, so showing it again can
		/// restore it; -1 means nothing saved yet.
		/// </summary>
		private int iInteractionsPos = -1;

		/// <summary>
		/// Constructor
		/// </summary>
		public AttributeModelView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Each "change all" menu item is shown only when the model offers that coding method.
		/// Extra tasks are appended to the Other Tasks drop-down, and the Contains check skips any
		/// item already there. The import button appears only when an import handler is given.
		/// </summary>
		public void Initialize(IAttributeModel modelinfo, IEnumerable<ToolStripItem> colAdditionalTasks, EventHandler funcImportLevels)
		{
			this.AttributeModel = modelinfo;
			this.menuChangeAllPartWorth.Available = AttributeModel.AvailableCodingMethods.Contains(AttributeCodingMethod.PartWorth);
			this.menuChangeAllLinear.Available = AttributeModel.AvailableCodingMethods.Contains(AttributeCodingMethod.Linear);
			this.menuChangeAllUserSpecified.Available = AttributeModel.AvailableCodingMethods.Contains(AttributeCodingMethod.UserSpecified);
			this.menuChangeAllLogLinear.Available = AttributeModel.AvailableCodingMethods.Contains(AttributeCodingMethod.LogLinear);
			this.menuChangeAllPiecewise.Available = AttributeModel.AvailableCodingMethods.Contains(AttributeCodingMethod.Piecewise);
			this.menuChangeAllExcluded.Available = AttributeModel.AvailableCodingMethods.Contains(AttributeCodingMethod.Excluded);
			if (colAdditionalTasks != null)
			{
				foreach (ToolStripItem tsbt in colAdditionalTasks)
				{
					if (!this.tsbtOtherTasks.DropDownItems.Contains(tsbt))
						this.tsbtOtherTasks.DropDownItems.Add(tsbt);
				}
			}
			if (funcImportLevels != null)
			{
				this.tsbtImportLevels.Available = true;
				this.tsbtImportLevels.Click += funcImportLevels;
			}
			else
				this.tsbtImportLevels.Available = false;
			LoadAttributeInformation();
			LoadInteractionInformation();
		}

		/// <summary>
		/// Passing a model swaps in a new one; passing null reloads from the current one. The
		/// current rows are read before reloading because clearing the grids resets them.
		/// </summary>
		public void RefreshDisplay(IAttributeModel modelinfo=null)
		{
			if (modelinfo != null)
				this.AttributeModel = modelinfo;
			int iAttRow = this.gridAttributes.CurrentCellAddress.Y;
			int iLevRow = this.gridLevels.CurrentCellAddress.Y;
			LoadAttributeInformation();
			LoadInteractionInformation();
			// A row is re-selected only if it still exists; with 5 rows and row 4 current, a model
			// that now has 3 attributes leaves nothing selected.
			if (iAttRow >= 0 && iAttRow < this.gridAttributes.RowCount)
				this.gridAttributes[colAttLabel.Index, iAttRow].Selected = true;
			if (iLevRow >= 0 && iLevRow < this.gridLevels.RowCount)
				this.gridLevels[colLevLabel.Index, iLevRow].Selected = true;
		}

		private void LoadAttributeInformation()
		{
			this.bLoading = true;
			// The combo columns are rebuilt on every load, so the coding choices follow the
			// model's current set of available methods.
			DataGridViewComboBoxHelper<AttributeCodingMethod>.CreateHelpers(ref this.colCoding, this.AttributeModel.AvailableCodingMethods);
			DataGridViewComboBoxHelper<AttributeRankOrder>.CreateHelpers(ref this.colOrder, EnumerationExtensions.GetValues<AttributeRankOrder>());
			this.gridAttributes.Rows.Clear();
			int iAttributes = this.AttributeModel.AttributeCount;
			this.gridAttributes.RowCount = iAttributes;
			for (int iA = 0; iA < iAttributes; iA++)
			{
				this.gridAttributes[colAttLabel.Index, iA].Value = this.AttributeModel.GetAttributeLabel(iA);
				this.gridAttributes[colCoding.Index, iA].Value = this.AttributeModel.GetAttributeCodingMethod(iA);
				this.gridAttributes[colOrder.Index, iA].Value = this.AttributeModel.GetAttributeRankOrder(iA);
			}
			this.bLoading = false;
			// Called directly so the level grid matches whichever attribute row is current after
			// the refill; with no current cell the level grid is left as it was.
			gridAttributes_CurrentCellChanged(this, EventArgs.Empty);
		}

		private void LoadLevelInformation(int iAtt)
		{
			this.bLoading = true;
			this.gridLevels.Rows.Clear();
			AttributeCodingMethod cm = this.AttributeModel.GetAttributeCodingMethod(iAtt);
			// A user-specified attribute shows no level rows, and the column and grid visibility
			// set by the previous attribute stay as they were.
			if (cm != AttributeCodingMethod.UserSpecified)
			{
				// The value column is shown only for linear coding, and the grid is hidden
				// entirely for excluded attributes.
				this.colValue.Visible = (cm == AttributeCodingMethod.Linear);
				this.gridLevels.Visible = (cm != AttributeCodingMethod.Excluded);
				int iL = this.AttributeModel.GetAttributeLevelCount(iAtt);
				this.gridLevels.RowCount = iL;
				for (int iLev = 0; iLev < iL; iLev++)
				{
					this.gridLevels[colLevLabel.Index, iLev].Value = this.AttributeModel.GetAttributeLevelLabel(iAtt, iLev);
					// This cast requires the model to also implement IAttributeInfo, otherwise it
					// throws InvalidCastException.
					this.gridLevels[colValue.Index, iLev].Value = ((IAttributeInfo)this.AttributeModel).GetAttributeLevelValue(iAtt, iLev, false);
				}
			}
			this.tsbtCopyLevLabels.Enabled = (cm != AttributeCodingMethod.UserSpecified);
			this.tsbtPasteLev.Enabled = (cm != AttributeCodingMethod.UserSpecified);
			// Pasting values is offered only when the value column is visible, that is, for linear
			// coding.
			this.menuPasteLevelValues.Enabled = (cm == AttributeCodingMethod.Linear);
			this.bLoading = false;
		}

		private void LoadInteractionInformation()
		{
			this.lvInteractions.Items.Clear();
			int iInt = this.AttributeModel.InteractionCount;
			for (int iI = 0; iI < iInt; iI++)
			{
				int iAtt1 = 0, iAtt2 = 0;
				this.AttributeModel.GetInteraction(iI, ref iAtt1, ref iAtt2);
				// Rows are added in the model's interaction order, so a list index is also a model
				// interaction index; the remove and edit handlers rely on this.
				this.lvInteractions.Items.Add(new ListViewItem(new String[] { this.AttributeModel.GetAttributeSummary(iAtt1),
					this.AttributeModel.GetAttributeSummary(iAtt2), this.AttributeModel.GetInteractionTermCount(iI).ToString() }));
			}
			if (iInt > 0)
				this.tslblInteractionTotals.Text = String.Format("[{0} interaction(s), {1} total interaction terms]", iInt, this.AttributeModel.GetTotalInteractionTerms());
			else
				this.tslblInteractionTotals.Text = String.Empty;
			// Clearing the list drops its selection, so the edit and remove buttons are synced by
			// hand here.
			lvInteractions_SelectedIndexChanged(this, EventArgs.Empty);
		}


		#region Attribute Info Event Handlers

		private void gridAttributes_CurrentCellChanged(object sender, EventArgs e)
		{
			if (this.gridAttributes.CurrentCell != null)
				LoadLevelInformation(this.gridAttributes.CurrentCellAddress.Y);
		}


		private void gridAttributes_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			if (this.bLoading)
				return;
			int iRow = e.RowIndex;
			// Row -1 is the header row and is ignored.
			if (iRow != -1)
			{
				int iCol = e.ColumnIndex;
				if (iCol == colAttLabel.Index)
				{
					String s = String.Empty;
					// Null or DBNull cells are stored as an empty label.
					if ((this.gridAttributes[iCol, iRow].Value != null) && (this.gridAttributes[iCol, iRow].Value != DBNull.Value))
						s = ((String)this.gridAttributes[iCol, iRow].Value);
					this.AttributeModel.SetAttributeLabel(iRow, s);
					// The interaction list shows attribute summaries, so it is rebuilt after any
					// label change.
					LoadInteractionInformation();
				}
				else if (iCol == colCoding.Index)
				{
					this.AttributeModel.SetAttributeCodingMethod(iRow, (AttributeCodingMethod)this.gridAttributes[iCol, iRow].Value);
					// The level display depends on the coding method, and term counts and totals
					// are reread from the model.
					LoadLevelInformation(iRow);
					LoadInteractionInformation();
				}
				else if (iCol == colOrder.Index)
					this.AttributeModel.SetAttributeRankOrder(iRow, (AttributeRankOrder)this.gridAttributes[iCol, iRow].Value);
			}
		}

		private void gridAttributes_CurrentCellDirtyStateChanged(object sender, EventArgs e)
		{
			// Commits each change at once, so a combo box choice raises CellValueChanged without
			// the user leaving the cell.
			this.gridAttributes.CommitEdit(DataGridViewDataErrorContexts.Commit);
		}

		private void menuChangeAllPartWorth_Click(object sender, EventArgs e)
		{
			int iAtts = this.AttributeModel.AttributeCount;
			for (int i = 0; i < iAtts; i++)
				this.AttributeModel.SetAttributeCodingMethod(i, AttributeCodingMethod.PartWorth);
			// The model is changed first, then the grid is refilled under the loading flag, so
			// setting the cells does not write back to the model again.
			LoadAttributeInformation();
			LoadInteractionInformation();
		}

		private void menuChangeAllLinear_Click(object sender, EventArgs e)
		{
			int iAtts = this.AttributeModel.AttributeCount;
			for (int i = 0; i < iAtts; i++)
				this.AttributeModel.SetAttributeCodingMethod(i, AttributeCodingMethod.Linear);
			LoadAttributeInformation();
			LoadInteractionInformation();
		}

		private void menuChangeAllUserSpecified_Click(object sender, EventArgs e)
		{
			int iAtts = this.AttributeModel.AttributeCount;
			for (int i = 0; i < iAtts; i++)
				this.AttributeModel.SetAttributeCodingMethod(i, AttributeCodingMethod.UserSpecified);
			LoadAttributeInformation();
			LoadInteractionInformation();
		}

		private void menuChangeAllLogLinear_Click(object sender, EventArgs e)
		{
			int iAtts = this.AttributeModel.AttributeCount;
			for (int i = 0; i < iAtts; i++)
				this.AttributeModel.SetAttributeCodingMethod(i, AttributeCodingMethod.LogLinear);
			LoadAttributeInformation();
			LoadInteractionInformation();
		}

		private void menuChangeAllPiecewise_Click(object sender, EventArgs e)
		{
			int iAtts = this.AttributeModel.AttributeCount;
			for (int i = 0; i < iAtts; i++)
				this.AttributeModel.SetAttributeCodingMethod(i, AttributeCodingMethod.Piecewise);
			LoadAttributeInformation();
			LoadInteractionInformation();
		}

		private void menuChangeAllExcluded_Click(object sender, EventArgs e)
		{
			int iAtts = this.AttributeModel.AttributeCount;
			for (int i = 0; i < iAtts; i++)
				this.AttributeModel.SetAttributeCodingMethod(i, AttributeCodingMethod.Excluded);
			LoadAttributeInformation();
			LoadInteractionInformation();
		}

		private void btCopyAttLabels_Click(object sender, EventArgs e)
		{
			String[] colOutput = new String[this.gridAttributes.RowCount];
			for (int i = 0; i < this.gridAttributes.RowCount; i++)
				colOutput[i] = (String)this.gridAttributes[colAttLabel.Index, i].Value;
			// String.Join writes a null cell value as an empty line, so the line count always
			// matches the row count.
			Clipboard.SetText(String.Join(Environment.NewLine, colOutput), TextDataFormat.UnicodeText);
		}

		private void btPasteAttLabels_Click(object sender, EventArgs e)
		{
			// Splitting on both CR and LF with empty entries removed accepts either line ending
			// but drops blank lines: "A\r\n\r\nB" gives ["A","B"], so B fills the second row.
			String[] colInput = ((Clipboard.GetDataObject().GetData(DataFormats.UnicodeText) as String) ?? String.Empty).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < this.gridAttributes.RowCount && i < colInput.Length; i++)
				this.gridAttributes[colAttLabel.Index, i].Value = colInput[i];
			this.gridAttributes.CurrentCell = null;
		}

		#endregion


		#region Level Info Event Handlers

		private void gridLevels_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			if (this.bLoading)
				return;
			// Levels belong to the attribute on the current attribute row; with no current
			// attribute cell (-1) the edit is not stored.
			int iAtt = this.gridAttributes.CurrentCellAddress.Y;
			if (iAtt != -1)
			{
				int iRow = e.RowIndex;
				int iCol = e.ColumnIndex;
				if (iCol == colLevLabel.Index)
				{
					String s = String.Empty;
					if ((this.gridLevels[iCol, iRow].Value != null) && (this.gridLevels[iCol, iRow].Value != DBNull.Value))
						s = ((String)this.gridLevels[iCol, iRow].Value);
					this.AttributeModel.SetAttributeLevelLabel(iAtt, iRow, s);
				}
				else if (iCol == colValue.Index)
					this.AttributeModel.SetAttributeLevelValue(iAtt, iRow, (double)this.gridLevels[colValue.Index, iRow].Value);
			}
		}

		private void gridLevels_CurrentCellDirtyStateChanged(object sender, EventArgs e)
		{
		}

		private void gridLevels_DataError(object sender, DataGridViewDataErrorEventArgs e)
		{
			// Suppresses the exception: the bad entry is not committed and no error dialog is
			// shown.
			e.Cancel = true;
			e.ThrowException = false;
		}

		private void btCopyLevLabels_Click(object sender, EventArgs e)
		{
			String[] colOutput = new String[this.gridLevels.RowCount];
			for (int i = 0; i < this.gridLevels.RowCount; i++)
				colOutput[i] = (String)this.gridLevels[colLevLabel.Index, i].Value;
			Clipboard.SetText(String.Join(Environment.NewLine, colOutput), TextDataFormat.UnicodeText);
		}

		private void menuPasteLevelLabels_Click(object sender, EventArgs e)
		{
			String[] colInput = ((Clipboard.GetDataObject().GetData(DataFormats.UnicodeText) as String) ?? String.Empty).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			for (int i = 0; i < this.gridLevels.RowCount && i < colInput.Length; i++)
				this.gridLevels[colLevLabel.Index, i].Value = colInput[i];
			this.gridLevels.CurrentCell = null;
		}

		private void menuPasteLevelValues_Click(object sender, EventArgs e)
		{
			String[] colInput = ((Clipboard.GetDataObject().GetData(DataFormats.UnicodeText) as String) ?? String.Empty).Split(new Char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			// Checks every clipboard line, even those past the last level row, and asks once for
			// each line that does not parse in the current culture; answering No on any of them
			// cancels the whole paste.
			foreach (string sVal in colInput)
			{
				double dVal = 0;
				if ((!Double.TryParse(sVal, out dVal)) && (MessageBox.Show(
					"Some of the values on the clipboard are not numeric, and the corresponding level values will be set to zero.  Do you want to continue?", "Paste", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No))
				{
					return;
				}
			}
			for (int i = 0; i < this.gridLevels.RowCount && i < colInput.Length; i++)
			{
				double dVal = 0;
				// A failed parse leaves zero: "1.5", "abc", "3" with Yes gives values 1.5, 0 and
				// 3.
				Double.TryParse(colInput[i], out dVal);
				this.gridLevels[colValue.Index, i].Value = dVal;
			}
			this.gridLevels.CurrentCell = null;
			return;
		}
		#endregion


		#region Interactions

		private void btShowHideInteractions_Click(object sender, EventArgs e)
		{
			// With CheckOnClick, Checked already holds the new state when Click fires, so true
			// here means show.
			if (this.tsbtShowHideInteractions.Checked)
			{
				this.tsbtShowHideInteractions.Image = Resources.HideInteractions;
				// A saved position is reused only if it leaves at least 150 pixels below it. For
				// example, with height 600 and saved 500, the limit is 450, so 450 is used.
				if (this.iInteractionsPos != -1 && this.iInteractionsPos < this.splitContainerAttInt.Height - 150)
					this.splitContainerAttInt.SplitterDistance = this.iInteractionsPos;
				else
					this.splitContainerAttInt.SplitterDistance = this.splitContainerAttInt.Height - 150;
				this.splitContainerAttInt.IsSplitterFixed = false;
			}
			else
			{
				this.tsbtShowHideInteractions.Image = Resources.ShowInteractions;
				this.iInteractionsPos = this.splitContainerAttInt.SplitterDistance;
				// Moves the splitter down so only the interaction toolbar stays visible, then
				// fixes it so the user cannot drag it open.
				this.splitContainerAttInt.SplitterDistance = this.splitContainerAttInt.Height - this.toolStripIntTasks.Height;
				this.splitContainerAttInt.IsSplitterFixed = true;
			}
		}

		private void lvInteractions_SizeChanged(object sender, EventArgs e)
		{
			// Splits the leftover width between the two attribute columns after the parameter
			// column and a 20-pixel margin; width 798 with a 120-pixel parameter column gives 658,
			// or 329 each.
			int iW = this.lvInteractions.Width - this.columnParameters.Width - 20;
			this.columnIntAtt1.Width = iW / 2;
			this.columnIntAtt2.Width = iW / 2;
		}

		private void tsbtAddInteraction_Click(object sender, EventArgs e)
		{
			using (InteractionForm frm = new InteractionForm())
			{
				// Index -1 asks the dialog for a new interaction; the list is rebuilt only if the
				// dialog returns OK.
				frm.Initialize(this.AttributeModel, -1);
				if (frm.ShowDialog(this) == DialogResult.OK)
					LoadInteractionInformation();
			}
		}

		private void tsbtEditInteraction_Click(object sender, EventArgs e)
		{
			// Editing needs exactly one selected row, which matches the edit button's enabled
			// state.
			if (this.lvInteractions.SelectedIndices.Count == 1)
			{
				using (InteractionForm frm = new InteractionForm())
				{
					frm.Initialize(this.AttributeModel, this.lvInteractions.SelectedIndices[0]);
					if (frm.ShowDialog(this) == DialogResult.OK)
						LoadInteractionInformation();
				}
			}
		}

		private void tsbtRemoveInteraction_Click(object sender, EventArgs e)
		{
			if (this.lvInteractions.SelectedIndices.Count > 0)
			{
				if (MessageBox.Show("This will remove the selected interaction(s).  Are you sure?", "Remove Interactions", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
					return;
				// Removes from the last selected position back to the first, so earlier list
				// indices still point to the same model interactions while later ones are removed.
				for (int i = this.lvInteractions.SelectedIndices.Count - 1; i >= 0; i--)
					this.AttributeModel.RemoveInteraction(this.lvInteractions.SelectedIndices[i]);
				LoadInteractionInformation();
			}
		}

		private void lvInteractions_SelectedIndexChanged(object sender, EventArgs e)
		{
			this.tsbtEditInteraction.Enabled = (this.lvInteractions.SelectedIndices.Count == 1);
			this.tsbtRemoveInteraction.Enabled = (this.lvInteractions.SelectedIndices.Count > 0);
		}

		private void lvInteractions_DoubleClick(object sender, EventArgs e)
		{
			if (this.lvInteractions.SelectedIndices.Count > 0)
			{
				InteractionForm frm = new InteractionForm();
				// With several rows selected, only the first selected interaction is opened.
				frm.Initialize(this.AttributeModel, this.lvInteractions.SelectedIndices[0]);
				if (frm.ShowDialog(this) == DialogResult.OK)
					LoadInteractionInformation();
			}
		}
		#endregion
	}
}

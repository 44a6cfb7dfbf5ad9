using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace BRASATEC.Forms.Controls
{
	/// <summary>
	/// A grid that takes text pasted with Ctrl+V into its cells, from the current cell on.
	/// </summary>
	public class DataGridView : System.Windows.Forms.DataGridView
	{
		/// <summary>
		/// Whether pasted text may separate its columns with spaces as well as tabs.
		/// </summary>
		[DefaultValue(true)]
		public bool AllowSpacesToParseColumns { get; set; }

		public DataGridView()
		{
			AllowSpacesToParseColumns = true;
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyData == (Keys.Control | Keys.V) && !IsCurrentCellInEditMode && CurrentCell != null && Clipboard.ContainsText())
			{
				PasteText(Clipboard.GetText());
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>
		/// One line of the text a row, one field a column. Fields past the grid's edges and on
		/// read-only or hidden cells are dropped; a field that does not parse leaves its cell as it
		/// was.
		/// </summary>
		internal void PasteText(string sText)
		{
			char[] acSeparators = AllowSpacesToParseColumns ? new[] { '\t', ' ' } : new[] { '\t' };
			string[] asLines = sText.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			for (int iLine = 0; iLine < asLines.Length && CurrentCell.RowIndex + iLine < RowCount; iLine++)
			{
				string[] asFields = asLines[iLine].Split(acSeparators, StringSplitOptions.RemoveEmptyEntries);
				for (int iField = 0; iField < asFields.Length && CurrentCell.ColumnIndex + iField < ColumnCount; iField++)
				{
					DataGridViewCell cell = this[CurrentCell.ColumnIndex + iField, CurrentCell.RowIndex + iLine];
					if (cell.ReadOnly || !cell.Visible)
						continue;
					try
					{
						cell.Value = cell.ParseFormattedValue(asFields[iField], cell.InheritedStyle, null, null);
					}
					catch (FormatException)
					{
					}
				}
			}
		}
	}
}

/*
 * A numeric text column and its cell that store doubles and turn them into text and back with the
 * column's Locale. The cell asks its owning column for the culture at each use, so changing the
 * column's Locale affects all its cells at once. Parsing throws FormatException on text that is
 * not a number, which callers such as the grid's paste can catch.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace BRASATEC.Forms.Controls
{
	/// <summary>
	/// A text column whose cells hold doubles, shown and parsed with the column's Locale.
	/// </summary>
	public class DataGridViewNumericTextBoxColumn : DataGridViewTextBoxColumn
	{
		public CultureInfo Locale { get; set; }

		public DataGridViewNumericTextBoxColumn()
		{
			CellTemplate = new DataGridViewNumericTextBoxCell();
			ValueType = typeof(double);
			Locale = CultureInfo.CurrentCulture;
		}

		public override object Clone()
		{
			// The base Clone copies only the properties it knows about, so Locale is copied by
			// hand; without this, a cloned column would fall back to the current culture.
			DataGridViewNumericTextBoxColumn column = (DataGridViewNumericTextBoxColumn)base.Clone();
			column.Locale = Locale;
			return column;
		}
	}

	public class DataGridViewNumericTextBoxCell : DataGridViewTextBoxCell
	{
		private CultureInfo Locale
		{
			get
			{
				// A cell that has no column yet, or whose column is some other type, uses the
				// current culture.
				DataGridViewNumericTextBoxColumn column = OwningColumn as DataGridViewNumericTextBoxColumn;
				return (column == null) ? CultureInfo.CurrentCulture : column.Locale;
			}
		}

		public override Type ValueType { get { return typeof(double); } }

		protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
		{
			if (value is double)
				return ((double)value).ToString(cellStyle.Format, Locale);
			return base.GetFormattedValue(value, rowIndex, ref cellStyle, valueTypeConverter, formattedValueTypeConverter, context);
		}

		public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
		{
			// Float with AllowThousands accepts a sign, a decimal point, an exponent and group
			// separators; under en-US, "1,234.5" gives 1234.5.
			return Double.Parse(Convert.ToString(formattedValue), NumberStyles.Float | NumberStyles.AllowThousands, Locale);
		}
	}
}

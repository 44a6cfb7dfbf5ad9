using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BRASATEC.Forms.Controls
{
	/// <summary>
	/// One entry of a combo column over an enumeration: the cell holds Value and shows
	/// Description.
	/// </summary>
	public class DataGridViewComboBoxHelper<T> where T : struct
	{
		public T Value { get; private set; }
		public string Description { get; private set; }

		public DataGridViewComboBoxHelper(T value)
		{
			Value = value;
			Description = ((Enum)(object)value).ToDescription();
		}

		/// <summary>
		/// Fills the column with one entry per value, so its cells hold the values themselves.
		/// </summary>
		public static void CreateHelpers(ref DataGridViewComboBoxColumn column, IEnumerable<T> values)
		{
			column.ValueType = typeof(T);
			column.ValueMember = "Value";
			column.DisplayMember = "Description";
			column.DataSource = values.Select(value => new DataGridViewComboBoxHelper<T>(value)).ToList();
		}
	}
}

namespace BRASATEC.Data.Conjoint
{
	/// <summary>
	/// Tables that set the price of a price attribute's levels by the levels of the attributes it
	/// depends on. A table has its price attribute, its participating attributes, and one tuple of
	/// level indices a row with that row's value and displayed label.
	/// </summary>
	public interface IConditionalPriceInfo
	{
		int TableCount { get; }

		void GetTable(int iTable, ref int iPriceAtt, ref int[] aiParticipatingAtts, ref int[][] aaiTuples, ref double[] adValues, ref string[] asLabels);

		/// <summary>
		/// Appends the table, so it gets the index TableCount - 1; it starts enabled, without
		/// missing levels.
		/// </summary>
		void AddTable(int iPriceAtt, int[] aiParticipatingAtts, int[][] aaiTuples, double[] adValues, string[] asLabels);

		void RemoveTable(int iTable);

		bool IsTableEnabled(int iTable);
		void SetTableEnabled(int iTable, bool bEnabled);

		/// <summary>
		/// Whether rows where a participating attribute has no level take part.
		/// </summary>
		bool IsMissingsIncluded(int iTable);
		void SetMissingsIncluded(int iTable, bool bIncluded);
	}
}

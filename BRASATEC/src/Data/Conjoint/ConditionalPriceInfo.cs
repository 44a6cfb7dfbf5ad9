/*
 * Holds each conditional price table in a private record and hands its parts back by index. A
 * table's position in the list is its index, so removing one shifts every later table down by one.
 * Tables start enabled, with missing levels left out, until changed through the setters.
 */
using System.Collections.Generic;

namespace BRASATEC.Data.Conjoint
{
	/// <summary>
	/// The conditional price tables of an exercise, held in memory.
	/// </summary>
	public class ConditionalPriceInfo : IConditionalPriceInfo
	{
		private class PriceTable
		{
			/// <summary>
			/// Index of the attribute whose price the table sets.
			/// </summary>
			public int PriceAttribute;
			public int[] ParticipatingAttributes;
			public int[][] Tuples;
			public double[] Values;
			public string[] Labels;
			/// <summary>
			/// Starts true, so a newly added table takes part until it is disabled.
			/// </summary>
			public bool Enabled = true;
			public bool MissingsIncluded;
		}

		private List<PriceTable> lstTables = new List<PriceTable>();

		public int TableCount { get { return lstTables.Count; } }

		public void GetTable(int iTable, ref int iPriceAtt, ref int[] aiParticipatingAtts, ref int[][] aaiTuples, ref double[] adValues, ref string[] asLabels)
		{
			// Arrays are reference types, so the caller gets the very arrays the table holds, and
			// a change to their elements changes the table.
			PriceTable table = lstTables[iTable];
			iPriceAtt = table.PriceAttribute;
			aiParticipatingAtts = table.ParticipatingAttributes;
			aaiTuples = table.Tuples;
			adValues = table.Values;
			asLabels = table.Labels;
		}

		public void AddTable(int iPriceAtt, int[] aiParticipatingAtts, int[][] aaiTuples, double[] adValues, string[] asLabels)
		{
			// The arrays are stored as given, without copying, so the caller's later changes to
			// them show up in the table.
			lstTables.Add(new PriceTable { PriceAttribute = iPriceAtt, ParticipatingAttributes = aiParticipatingAtts, Tuples = aaiTuples, Values = adValues, Labels = asLabels });
		}

		public void RemoveTable(int iTable) { lstTables.RemoveAt(iTable); }

		public bool IsTableEnabled(int iTable) { return lstTables[iTable].Enabled; }
		public void SetTableEnabled(int iTable, bool bEnabled) { lstTables[iTable].Enabled = bEnabled; }

		public bool IsMissingsIncluded(int iTable) { return lstTables[iTable].MissingsIncluded; }
		public void SetMissingsIncluded(int iTable, bool bIncluded) { lstTables[iTable].MissingsIncluded = bIncluded; }
	}
}

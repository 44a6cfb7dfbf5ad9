using System.ComponentModel;

namespace BRASATEC.Data.Conjoint
{
	/// <summary>
	/// A known order of preference of an attribute's levels, if any.
	/// </summary>
	public enum AttributeRankOrder
	{
		[Description("None")]
		NotRank,
		[Description("Best to worst")]
		BestToWorst,
		[Description("Worst to best")]
		WorstToBest
	}
}

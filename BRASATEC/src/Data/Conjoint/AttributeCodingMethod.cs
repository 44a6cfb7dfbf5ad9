using System.ComponentModel;

namespace BRASATEC.Data.Conjoint
{
	/// <summary>
	/// How the levels of an attribute are coded into parameters.
	/// </summary>
	public enum AttributeCodingMethod
	{
		[Description("Part Worth")]
		PartWorth,
		[Description("Linear")]
		Linear,
		[Description("User-specified")]
		UserSpecified,
		[Description("Log-linear")]
		LogLinear,
		[Description("Piecewise")]
		Piecewise,
		[Description("Excluded")]
		Excluded,
		/// <summary>
		/// The simulator workbooks' name for coding by level; it estimates as part-worth does.
		/// </summary>
		[Description("Categorical")]
		Categorical
	}
}

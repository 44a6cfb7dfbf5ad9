namespace BRASATEC.Data
{
	/// <summary>
	/// Which respondent variable weighs each respondent.
	/// </summary>
	public interface IRespondentWeightInfo
	{
		/// <summary>
		/// One-based index of the weighting variable; 0 means no weighting.
		/// </summary>
		int WeightingVariable { get; set; }

		double GetRespondentWeight(double[] adVariables);
	}
}

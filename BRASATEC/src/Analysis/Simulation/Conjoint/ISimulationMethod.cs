namespace BRASATEC.Analysis.Simulation.Conjoint
{
	/// <summary>
	/// Turns the product utilities of one respondent into shares of choice.
	/// </summary>
	public interface ISimulationMethod
	{
		/// <summary>
		/// options: a row per real product, a column per attribute, holding the value of the
		/// product's level (0: no level). codedoptions: a row per product, the None alternative
		/// last when it is used. dExponent scales the utilities; bPercentages gives the shares as
		/// percentages instead of fractions.
		/// </summary>
		void Initialize(double[][] options, double[][] codedoptions, int respondentcount, double dExponent, bool bPercentages);

		/// <summary>
		/// Replaces the product utilities of the respondent named by id with their shares, weighted
		/// by dWeight.
		/// </summary>
		void AdjustShares(string id, double dWeight, ref double[] productsums);
	}
}

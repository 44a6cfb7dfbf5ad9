namespace BRASATEC.Analysis.Simulation.Conjoint
{
	/// <summary>
	/// The settings of the simulation methods for a scenario.
	/// </summary>
	public class ConjointScenarioSettings
	{
		public RFCSettings RFCSettings { get; private set; }

		public ConjointScenarioSettings()
		{
			RFCSettings = new RFCSettings();
		}
	}

	public class RFCSettings
	{
		/// <summary>
		/// The attributes whose levels get correlated (attribute) error; the others, such as price,
		/// get none.
		/// </summary>
		public int[] AttributesUsingCorrelatedError { get; set; }

		public RFCSettings()
		{
			AttributesUsingCorrelatedError = new int[0];
		}
	}
}

namespace BRASATEC.Data
{
	/// <summary>
	/// A respondent variable of the study, such as age or a weight.
	/// </summary>
	public class DemographicVariable
	{
		public string Label { get; set; }

		public VariableDataType VariableType { get; set; }
	}
}

namespace BRASATEC.Data
{
	/// <summary>
	/// The kind of values a variable holds: Numeric and Character for study variables, Continuous
	/// and Nominal for attribute levels, Float and Integer for demographic variables.
	/// </summary>
	public enum VariableDataType
	{
		Numeric,
		Character,
		Continuous,
		Nominal,
		Float,
		Integer
	}
}

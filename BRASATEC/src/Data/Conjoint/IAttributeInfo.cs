namespace BRASATEC.Data.Conjoint
{
	/// <summary>
	/// The attributes of a conjoint exercise and their levels, as labels and values.
	/// </summary>
	public interface IAttributeInfo
	{
		int AttributeCount { get; }

		string GetAttributeLabel(int iAtt);
		void SetAttributeLabel(int iAtt, string sLabel);

		VariableDataType GetAttributeVariableType(int iAtt);
		void SetAttributeVariableType(int iAtt, VariableDataType type);

		bool GetAttributeIsPrice(int iAtt);
		void SetAttributeIsPrice(int iAtt, bool bIsPrice);

		string[] GetAttributeLevelLabels(int iAtt);
		void SetAttributeLevelLabel(int iAtt, int iLev, string sLabel);

		/// <summary>
		/// bTransformed gives the values as the attribute's coding uses them: their natural
		/// logarithms under log-linear coding, the values themselves otherwise.
		/// </summary>
		double[] GetAttributeLevelValues(int iAtt, bool bTransformed);
		double GetAttributeLevelValue(int iAtt, int iLev, bool bTransformed);
		void SetAttributeLevelValue(int iAtt, int iLev, double dValue);
	}
}

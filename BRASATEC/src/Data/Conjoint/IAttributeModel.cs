using System.Collections.Generic;

namespace BRASATEC.Data.Conjoint
{
	/// <summary>
	/// The attributes of a conjoint exercise as they are estimated: their codings, rank orders,
	/// levels and the interactions between pairs of them.
	/// </summary>
	public interface IAttributeModel
	{
		IEnumerable<AttributeCodingMethod> AvailableCodingMethods { get; }

		int AttributeCount { get; }

		string GetAttributeLabel(int iAtt);
		void SetAttributeLabel(int iAtt, string sLabel);

		AttributeCodingMethod GetAttributeCodingMethod(int iAtt);
		void SetAttributeCodingMethod(int iAtt, AttributeCodingMethod method);

		AttributeRankOrder GetAttributeRankOrder(int iAtt);
		void SetAttributeRankOrder(int iAtt, AttributeRankOrder order);

		int GetAttributeLevelCount(int iAtt);
		string GetAttributeLevelLabel(int iAtt, int iLev);
		void SetAttributeLevelLabel(int iAtt, int iLev, string sLabel);
		void SetAttributeLevelValue(int iAtt, int iLev, double dValue);

		/// <summary>
		/// The text that stands for the attribute in the list of interactions.
		/// </summary>
		string GetAttributeSummary(int iAtt);

		int InteractionCount { get; }
		void GetInteraction(int iInt, ref int iAtt1, ref int iAtt2);
		void AddInteraction(int iAtt1, int iAtt2);
		void SetInteraction(int iInt, int iAtt1, int iAtt2);
		void RemoveInteraction(int iInt);

		/// <summary>
		/// The number of expanded parameters of one interaction.
		/// </summary>
		int GetInteractionTermCount(int iInt);
		int GetTotalInteractionTerms();
	}
}

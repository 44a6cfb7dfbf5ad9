using System;
using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Data.Conjoint
{
	/// <summary>
	/// Attributes with their levels, codings and rank orders, and the interactions between pairs
	/// of them.
	/// </summary>
	public class AttributeModel : IAttributeModel, IAttributeInfo
	{
		private class AttributeData
		{
			public string Label;
			public VariableDataType VariableType;
			public AttributeCodingMethod CodingMethod;
			public AttributeRankOrder RankOrder;
			public bool IsPrice;
			public List<string> LevelLabels = new List<string>();
			public List<double> LevelValues = new List<double>();
		}

		private List<AttributeData> lstAttributes = new List<AttributeData>();
		/// <summary>
		/// Each entry holds the indices of the two attributes that interact.
		/// </summary>
		private List<int[]> lstInteractions = new List<int[]>();

		public IEnumerable<AttributeCodingMethod> AvailableCodingMethods
		{
			get { return EnumerationExtensions.GetValues<AttributeCodingMethod>(); }
		}

		public int AttributeCount { get { return lstAttributes.Count; } }

		public int InteractionCount { get { return lstInteractions.Count; } }

		public void AddAttribute(string sLabel, VariableDataType type, AttributeCodingMethod method, AttributeRankOrder order, bool bIsPrice)
		{
			lstAttributes.Add(new AttributeData { Label = sLabel, VariableType = type, CodingMethod = method, RankOrder = order, IsPrice = bIsPrice });
		}

		public void AddAttributeLevel(int iAtt, string sLabel, double dValue)
		{
			lstAttributes[iAtt].LevelLabels.Add(sLabel);
			lstAttributes[iAtt].LevelValues.Add(dValue);
		}

		public string GetAttributeLabel(int iAtt) { return lstAttributes[iAtt].Label; }
		public void SetAttributeLabel(int iAtt, string sLabel) { lstAttributes[iAtt].Label = sLabel; }

		public VariableDataType GetAttributeVariableType(int iAtt) { return lstAttributes[iAtt].VariableType; }
		public void SetAttributeVariableType(int iAtt, VariableDataType type) { lstAttributes[iAtt].VariableType = type; }

		public bool GetAttributeIsPrice(int iAtt) { return lstAttributes[iAtt].IsPrice; }
		public void SetAttributeIsPrice(int iAtt, bool bIsPrice) { lstAttributes[iAtt].IsPrice = bIsPrice; }

		public AttributeCodingMethod GetAttributeCodingMethod(int iAtt) { return lstAttributes[iAtt].CodingMethod; }
		public void SetAttributeCodingMethod(int iAtt, AttributeCodingMethod method) { lstAttributes[iAtt].CodingMethod = method; }

		public AttributeRankOrder GetAttributeRankOrder(int iAtt) { return lstAttributes[iAtt].RankOrder; }
		public void SetAttributeRankOrder(int iAtt, AttributeRankOrder order) { lstAttributes[iAtt].RankOrder = order; }

		public int GetAttributeLevelCount(int iAtt) { return lstAttributes[iAtt].LevelLabels.Count; }

		public string GetAttributeLevelLabel(int iAtt, int iLev) { return lstAttributes[iAtt].LevelLabels[iLev]; }
		public string[] GetAttributeLevelLabels(int iAtt) { return lstAttributes[iAtt].LevelLabels.ToArray(); }
		public void SetAttributeLevelLabel(int iAtt, int iLev, string sLabel) { lstAttributes[iAtt].LevelLabels[iLev] = sLabel; }

		public double GetAttributeLevelValue(int iAtt, int iLev, bool bTransformed)
		{
			double dValue = lstAttributes[iAtt].LevelValues[iLev];
			return (bTransformed && lstAttributes[iAtt].CodingMethod == AttributeCodingMethod.LogLinear) ? Math.Log(dValue) : dValue;
		}

		public double[] GetAttributeLevelValues(int iAtt, bool bTransformed)
		{
			return Enumerable.Range(0, GetAttributeLevelCount(iAtt)).Select(iLev => GetAttributeLevelValue(iAtt, iLev, bTransformed)).ToArray();
		}

		public void SetAttributeLevelValue(int iAtt, int iLev, double dValue) { lstAttributes[iAtt].LevelValues[iLev] = dValue; }

		/// <summary>
		/// The number of parameters the attribute's coding estimates. Part-worth (and categorical)
		/// coding has one per level but the reference level, piecewise coding one slope per
		/// segment between neighbouring levels, linear and log-linear coding one slope,
		/// user-specified coding its one user-coded column, and an excluded attribute none.
		/// </summary>
		public int GetAttributeParameterCount(int iAtt)
		{
			switch (GetAttributeCodingMethod(iAtt))
			{
				case AttributeCodingMethod.PartWorth:
				case AttributeCodingMethod.Categorical:
				case AttributeCodingMethod.Piecewise:
					return Math.Max(0, GetAttributeLevelCount(iAtt) - 1);
				case AttributeCodingMethod.Excluded:
					return 0;
				default:
					return 1;
			}
		}

		/// <summary>
		/// The label with the coding, for example "Brand (Part Worth, 3 levels)".
		/// </summary>
		public string GetAttributeSummary(int iAtt)
		{
			return String.Format("{0} ({1}, {2} levels)", GetAttributeLabel(iAtt), GetAttributeCodingMethod(iAtt).ToDescription(), GetAttributeLevelCount(iAtt));
		}

		public void GetInteraction(int iInt, ref int iAtt1, ref int iAtt2)
		{
			iAtt1 = lstInteractions[iInt][0];
			iAtt2 = lstInteractions[iInt][1];
		}

		public void AddInteraction(int iAtt1, int iAtt2) { lstInteractions.Add(new[] { iAtt1, iAtt2 }); }
		public void SetInteraction(int iInt, int iAtt1, int iAtt2) { lstInteractions[iInt] = new[] { iAtt1, iAtt2 }; }
		public void RemoveInteraction(int iInt) { lstInteractions.RemoveAt(iInt); }

		/// <summary>
		/// Every parameter of one attribute is crossed with every parameter of the other.
		/// </summary>
		public int GetInteractionTermCount(int iInt)
		{
			return GetAttributeParameterCount(lstInteractions[iInt][0]) * GetAttributeParameterCount(lstInteractions[iInt][1]);
		}

		public int GetTotalInteractionTerms()
		{
			return Enumerable.Range(0, InteractionCount).Sum(iInt => GetInteractionTermCount(iInt));
		}
	}
}

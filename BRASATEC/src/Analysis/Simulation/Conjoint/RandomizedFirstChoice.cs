using System;
using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
	/// <summary>
	/// Randomized First Choice (Orme and Huber, 2000). In each draw every alternative's utility
	/// gets an independent Gumbel product error, and every product also gets the attribute error
	/// of each of its levels on the attributes using correlated error, drawn once per level and
	/// draw, so products alike on those attributes stay alike. The share of an alternative is the
	/// fraction of draws in which it has the highest utility.
	/// </summary>
	public class RandomizedFirstChoice : ISimulationMethod
	{
		/// <summary>
		/// All respondents together get at least this many draws.
		/// </summary>
		public const int TotalDraws = 100000;

		private readonly bool bUseNone;
		private readonly int[] aiCorrelatedAtts;

		private int iAlternatives;
		private int iDraws;
		private double dExponent;
		private bool bPercentages;
		/// <summary>
		/// For each correlated attribute, the index of each real product's level among the distinct
		/// values of that attribute, or -1 where the product has no level.
		/// </summary>
		private int[][] aaiLevelOfProduct;
		private int[] aiLevelCounts;

		public RandomizedFirstChoice(bool useNone, int[] attributesUsingCorrelatedError)
		{
			this.bUseNone = useNone;
			this.aiCorrelatedAtts = attributesUsingCorrelatedError ?? new int[0];
		}

		public void Initialize(double[][] options, double[][] codedoptions, int respondentcount, double dExponent, bool bPercentages)
		{
			this.iAlternatives = codedoptions.Length;
			if (this.iAlternatives != options.Length + (this.bUseNone ? 1 : 0))
				throw new ArgumentException("The coded options must have a row for each product, and one for None when it is used.");
			this.iDraws = (TotalDraws + Math.Max(1, respondentcount) - 1) / Math.Max(1, respondentcount);
			this.dExponent = dExponent;
			this.bPercentages = bPercentages;

			this.aaiLevelOfProduct = new int[this.aiCorrelatedAtts.Length][];
			this.aiLevelCounts = new int[this.aiCorrelatedAtts.Length];
			for (int iA = 0; iA < this.aiCorrelatedAtts.Length; iA++)
			{
				var levels = new Dictionary<double, int>();
				this.aaiLevelOfProduct[iA] = new int[options.Length];
				for (int iP = 0; iP < options.Length; iP++)
				{
					double dValue = options[iP][this.aiCorrelatedAtts[iA]];
					int iLevel = -1;
					if (dValue != 0.0 && !levels.TryGetValue(dValue, out iLevel))
					{
						iLevel = levels.Count;
						levels.Add(dValue, iLevel);
					}
					this.aaiLevelOfProduct[iA][iP] = iLevel;
				}
				this.aiLevelCounts[iA] = levels.Count;
			}
		}

		public void AdjustShares(string id, double dWeight, ref double[] productsums)
		{
			if (productsums.Length != this.iAlternatives)
				throw new ArgumentException("There must be a utility for each product, and one for None when it is used.");
			int iProducts = this.iAlternatives - (this.bUseNone ? 1 : 0);
			Random random = new Random(StableHash(id));
			int[] aiWins = new int[this.iAlternatives];
			double[] adUtility = new double[this.iAlternatives];
			double[] adLevelError = new double[this.aiLevelCounts.DefaultIfEmpty(0).Max()];

			for (int iDraw = 0; iDraw < this.iDraws; iDraw++)
			{
				for (int iP = 0; iP < this.iAlternatives; iP++)
					adUtility[iP] = this.dExponent * productsums[iP] + Gumbel(random);
				for (int iA = 0; iA < this.aiCorrelatedAtts.Length; iA++)
				{
					for (int iL = 0; iL < this.aiLevelCounts[iA]; iL++)
						adLevelError[iL] = Gumbel(random);
					for (int iP = 0; iP < iProducts; iP++)
						if (this.aaiLevelOfProduct[iA][iP] != -1)
							adUtility[iP] += adLevelError[this.aaiLevelOfProduct[iA][iP]];
				}
				int iBest = 0;
				for (int iP = 1; iP < this.iAlternatives; iP++)
					if (adUtility[iP] > adUtility[iBest])
						iBest = iP;
				aiWins[iBest]++;
			}

			double dScale = dWeight * (this.bPercentages ? 100.0 : 1.0) / this.iDraws;
			productsums = aiWins.Select(iWins => iWins * dScale).ToArray();
		}

		/// <summary>
		/// A standard Gumbel (extreme value) draw.
		/// </summary>
		private static double Gumbel(Random random)
		{
			double dU;
			do
				dU = random.NextDouble();
			while (dU == 0.0);
			return -Math.Log(-Math.Log(dU));
		}

		/// <summary>
		/// FNV-1a over the characters, so the same id seeds the same draws in every process (unlike
		/// String.GetHashCode).
		/// </summary>
		private static int StableHash(string id)
		{
			unchecked
			{
				uint uHash = 2166136261;
				foreach (char c in id ?? String.Empty)
					uHash = (uHash ^ c) * 16777619;
				return (int)uHash;
			}
		}
	}
}

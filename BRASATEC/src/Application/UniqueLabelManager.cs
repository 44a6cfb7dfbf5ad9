using System;
using System.Collections.Generic;

namespace BRASATEC.Application
{
	/// <summary>
	/// Keeps a set of labels that are taken, and hands out labels that are not.
	/// </summary>
	public class UniqueLabelManager
	{
		private HashSet<string> setLabels = new HashSet<string>();

		/// <summary>
		/// Registers the label and returns it. With bMakeUnique, a label already taken first gets
		/// the lowest suffix " (2)", " (3)", … that is free; without it, the label is registered as
		/// given.
		/// </summary>
		public string Uniqueify(string sLabel, bool bMakeUnique)
		{
			string sResult = sLabel;
			for (int i = 2; bMakeUnique && setLabels.Contains(sResult); i++)
				sResult = String.Format("{0} ({1})", sLabel, i);
			setLabels.Add(sResult);
			return sResult;
		}

		/// <summary>
		/// Registers each label, as Uniqueify does.
		/// </summary>
		public void AddRange(IEnumerable<string> labels, bool bMakeUnique)
		{
			foreach (string sLabel in labels)
				Uniqueify(sLabel, bMakeUnique);
		}

		/// <summary>
		/// Releases the label, so it may be handed out again.
		/// </summary>
		public void Remove(string sLabel)
		{
			setLabels.Remove(sLabel);
		}
	}
}

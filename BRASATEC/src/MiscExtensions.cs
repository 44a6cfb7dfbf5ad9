using System;

namespace BRASATEC
{
	public static class MiscExtensions
	{
		/// <summary>
		/// The number as plain decimal text in the current culture, without an exponent: 1E-05
		/// gives "0.00001" and 1E+20 gives "100000000000000000000".
		/// </summary>
		public static string NoScientificNotation(this double dValue)
		{
			return dValue.ToString("0." + new String('#', 339));
		}
	}
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace BRASATEC
{
	public static class EnumerationExtensions
	{
		/// <summary>
		/// Every value of the enumeration, in declaration order.
		/// </summary>
		public static IEnumerable<T> GetValues<T>()
		{
			return Enum.GetValues(typeof(T)).Cast<T>();
		}

		/// <summary>
		/// The text of the value's [Description], or its name where it has none.
		/// </summary>
		public static string ToDescription(this Enum value)
		{
			string sName = value.ToString();
			var field = value.GetType().GetField(sName);
			var attribute = (field == null) ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
			return (attribute == null) ? sName : attribute.Description;
		}

		/// <summary>
		/// The value whose name or description is the given text, ignoring case.
		/// </summary>
		public static T FromString<T>(this string sText) where T : struct
		{
			T result;
			if (Enum.TryParse(sText, true, out result))
				return result;
			foreach (T value in GetValues<T>())
			{
				if (String.Equals(((Enum)(object)value).ToDescription(), sText, StringComparison.OrdinalIgnoreCase))
					return value;
			}
			throw new ArgumentException(String.Format("'{0}' is not a {1}.", sText, typeof(T).Name));
		}
	}
}

using System;
using System.Linq;

namespace BRASATEC
{
	/// <summary>
	/// Helpers for the rectangular ranges a worksheet passes and the masks that pick their rows.
	/// </summary>
	public static class ArrayExtensions
	{
		public static int RowCount<T>(this T[,] array)
		{
			return array.GetLength(0);
		}

		public static int ColumnCount<T>(this T[,] array)
		{
			return array.GetLength(1);
		}

		/// <summary>
		/// True when both arrays have the same length and equal entries.
		/// </summary>
		public static bool CompareTo<T>(this T[] array, T[] other)
		{
			return other != null && array.SequenceEqual(other);
		}

		/// <summary>
		/// True when both arrays have the same rows and columns and equal entries.
		/// </summary>
		public static bool CompareTo<T>(this T[,] array, T[,] other)
		{
			return other != null && array.RowCount() == other.RowCount() && array.ColumnCount() == other.ColumnCount() &&
				array.Cast<T>().SequenceEqual(other.Cast<T>());
		}

		public static T[] Copy<T>(this T[] array)
		{
			return (T[])array.Clone();
		}

		public static T[,] Copy<T>(this T[,] array)
		{
			return (T[,])array.Clone();
		}

		public static T[][] ToJaggedMatrix<T>(this T[,] array)
		{
			return Enumerable.Range(0, array.RowCount())
				.Select(iRow => Enumerable.Range(0, array.ColumnCount()).Select(iCol => array[iRow, iCol]).ToArray())
				.ToArray();
		}

		/// <summary>
		/// The entries (or rows) whose flag is true, in order; the mask is at least as long as the
		/// array.
		/// </summary>
		public static T[] Mask<T>(this T[] array, bool[] mask)
		{
			return array.Where((value, i) => mask[i]).ToArray();
		}

		/// <summary>
		/// The first iCount flags.
		/// </summary>
		public static bool[] Truncate(this bool[] mask, int iCount)
		{
			return mask.Take(iCount).ToArray();
		}

		/// <summary>
		/// Undoes Mask: the values go back to the true positions in order, and the false ones get
		/// the default value (0 for numbers).
		/// </summary>
		public static T[] Unmask<T>(this T[] array, bool[] mask)
		{
			T[] result = new T[mask.Length];
			int iNext = 0;
			for (int i = 0; i < mask.Length; i++)
				if (mask[i])
					result[i] = array[iNext++];
			return result;
		}
	}
}

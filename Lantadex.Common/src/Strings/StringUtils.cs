/*
 * Small string helpers: a trim that accepts null, and joins of string or int arrays with a
 * delimiter.
 */
using System;
using System.Text;

namespace Lantadex.Common.Strings
{
	public class StringUtils
	{
		private StringUtils() { }

		public static string Trim(string str) 
		{
			if (str == null)
				return null;
			return str.Trim();
		}

		/// <summary>
		/// Puts delim only between items, so ["a","b","c"] with "," gives "a,b,c" and an empty
		/// array gives "".
		/// </summary>
		public static string FlattenArray(string[] array, string delim)
		{
			StringBuilder s = new StringBuilder();
			for (int i = 0; i < array.Length; i++)
			{
				s.Append(array[i]);
				if (i < array.Length - 1)
				s.Append(delim);
			}
			return s.ToString();
				
		}
		public static string FlattenArray(int[] array, string delim)
		{
			StringBuilder s = new StringBuilder();
			for (int i = 0; i < array.Length; i++)
			{
				s.Append(array[i]);
				if (i < array.Length - 1)
					s.Append(delim);
			}
			return s.ToString();

		}
	}
}

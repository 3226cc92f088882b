/*
 * Converts loosely typed values to ints, booleans or arrays of another element type. ToInt32Array
 * uses ChangeArrayType, and ToBoolean uses Logic.IsIn for its word match.
 */
using System;
using Lantadex.Common;

namespace Lantadex.Common
{

	public class Convert
	{
		/// <summary>
		/// Returns defNull for a null value and defEx when System.Convert throws, for example on
		/// the text "abc".
		/// </summary>
		public static int ToInt32(object value, int defNull, int defEx) 
		{
			try
			{
				if(value == null)
					return defNull;
				return System.Convert.ToInt32(value);
			}
			catch(Exception)
			{
				return defEx;
			}
		}

		public static int[] ToInt32Array(Array array) 
		{
			
			return (int[])ChangeArrayType(array, typeof(int));
		}

		public static Array ChangeArrayType(Array array, Type outputType) 
		{
			// Each element is converted with ChangeType, so one element that cannot be converted
			// makes the whole call throw.
			Array ret = Array.CreateInstance(outputType, array.Length);
			for(int x=0; x < array.Length; x++) 
			{
				ret.SetValue(System.Convert.ChangeType(array.GetValue(x), outputType), x);
			}
			return ret;
		}

		public static bool ToBoolean(string val)
		{
			// Lowercasing first makes "YES" and "On" count as true; any other text, including "1",
			// gives false.
			val = val.ToLower();
			return Logic.IsIn(val, "on", "true", "yes");
		}

	}
}

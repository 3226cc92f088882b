/*
 * Builds resized copies of arrays of any element type. Each method allocates a new array one
 * element shorter or longer and copies elements across, so the source array is left unchanged.
 */
using System;

namespace Lantadex.Common.Collections
{
	public class ArrayUtils
	{
		private ArrayUtils()
		{
		}

		public static Array RemoveItem(Array srcArray, int indexToRemove)
		{
			// The new array keeps the source's element type, so a string[] stays a string[] and
			// the caller can cast the result back.
			Array destinationArray = Array.CreateInstance(srcArray.GetType().GetElementType(), srcArray.Length - 1);

			Array.Copy(srcArray, 0, destinationArray, 0, indexToRemove);
			// Shifts the tail down one slot: for length 5 and index 2, source items 3 and 4 land
			// at 2 and 3.
			Array.Copy(srcArray, indexToRemove + 1, destinationArray, indexToRemove, srcArray.Length - indexToRemove -1);

			return destinationArray;
		}

		public static Array AddItem(Array srcArray, object item)
		{
			Array destinationArray = Array.CreateInstance(srcArray.GetType().GetElementType(), srcArray.Length + 1);

			Array.Copy(srcArray, 0, destinationArray, 0, srcArray.Length);
			// The new item always goes in the last slot.
			destinationArray.SetValue(item, destinationArray.Length - 1);

			return destinationArray;
		}
	}
}

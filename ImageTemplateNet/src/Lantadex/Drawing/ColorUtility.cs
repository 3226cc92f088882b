using System;

namespace Lantadex.Drawing
{
	/// <summary>
	/// A class that maintains some static utility methods for use when handling colors
	/// </summary>
	public static class ColorUtility
	{
		/// <summary>
		/// Get a color from a specified string.  This can handle hex definitions (so a value like '#FFEEDD' is valid.
		/// Standard web names of colors are also valid ('Red','Black', etc.
		/// </summary>
		/// <param name="color">Either a hexidecimal representation, or a name of a web color</param>
		/// <returns>The converted value as a color.</returns>
		public static System.Drawing.Color GetColor(string color)
		{
			// Null or empty input returns Color.Empty rather than throwing.
			System.Drawing.Color c=System.Drawing.Color.Empty;
			if(!string.IsNullOrEmpty(color))
			{
				if(color.StartsWith("#"))
				{//we have an absolute hex code
					c=HexColor.GetColorFromHex(color.Substring(1));
				}
				else
				{//we have one of the named colors
					// Unknown names do not throw here; Color.FromName returns a color with zero
					// ARGB for them.
					c=System.Drawing.Color.FromName(color);
				}
			}
			return c;
		}
	}
}

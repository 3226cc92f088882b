using System;
using System.Drawing;

namespace Lantadex.Drawing
{
	/// <summary>
	/// A representation of a hex color.. this class contains a few utility methods for translating between
	/// like hex values, and .NET color objects.
	/// </summary>
	public class HexColor
	{
		/// <summary>
		/// Sums each character as a base 16 digit weighted by its position from the right, so "1F"
		/// gives 1*16 + 15 = 31. The result is read as a packed ARGB integer; six digits carry no
		/// alpha and give an opaque color.
		/// </summary>
		public static Color GetColorFromHex(string hex)
		{
			int sum=0;
			//convert the string into a char.
			char[] c=hex.ToCharArray();

			//loop through the characters that make up the string..
			for(int i=0;i<c.Length;i++)
			{
				char digit=char.ToUpperInvariant(c[i]);
				int pow = c.Length - i - 1;
				int digitValue;
				if (char.IsDigit(digit))
				{
					// Subtracting 48 maps '0' to '9' onto 0 to 9.
					digitValue = digit-48;
				}
				else 
				{
					// Subtracting 65 and adding 10 maps upper case 'A' to 'F' onto 10 to 15.
					digitValue = digit - 65 + 10;
				}
				int val=(int)Math.Pow(16, pow) * digitValue;
				sum+=val;
			}
			return c.Length==6 ? Color.FromArgb(255, Color.FromArgb(sum)) : Color.FromArgb(sum);
		}
	}
}

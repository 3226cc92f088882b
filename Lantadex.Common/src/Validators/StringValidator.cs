/*
 * Checks strings for being blank or for holding digits.
 */
using System;

namespace Lantadex.Common.Validators
{
	public class StringValidator
	{
		private StringValidator()
		{
		}

		public static bool IsEmpty(string s)
		{
			// Counts whitespace-only text as empty as well as null.
			return s == null || s.Trim().Length == 0; 
		}

		public static bool DoesStringContainDigits(string s)
		{
			if (s == null)
				return false;
			foreach (Char letter in s)
			{
				// Char.IsDigit accepts any Unicode decimal digit, not only 0–9.
				if (Char.IsDigit(letter))
					return true;
			}
			return false;
		}
	}
}

/*
 * Checks whether text has the shape of an e-mail address by matching it against one regular
 * expression.
 */
using System;
using System.Text.RegularExpressions;

namespace Lantadex.Common.Validators
{

	public class EmailValidator
	{
		protected EmailValidator()
		{
		}

		public static bool IsValidFormat(string inputEmail)
		{
			if(inputEmail == null)
				return false;
			String strRegex = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" + 
				@"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" + 
				@".)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
			Regex re = new Regex(strRegex);
			if (re.IsMatch(inputEmail))
				return true;
			else
				return false;
		}
	}
}

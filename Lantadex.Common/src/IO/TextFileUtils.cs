/*
 * Reads a whole text file into one string, given either a path or a FileInfo.
 */
using System;
using System.IO;

namespace Lantadex.Common.IO
{
	public class TextFileUtils
	{
		private TextFileUtils() { }

		public static String ReadText(string fileName)
		{
			// The using block disposes the reader even though the method returns from inside it.
			using (StreamReader streamReader = new StreamReader(fileName))
			{
				return streamReader.ReadToEnd();
			}
		}
		public static String ReadText(FileInfo file)
		{
			return ReadText(file.FullName);
		}

	}
}

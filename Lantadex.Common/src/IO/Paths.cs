/*
 * Works out the running program's folder and joins any number of path parts.
 */
using System.Diagnostics;
using System.IO;

namespace Lantadex.Common.IO
{
	public class Paths
	{
		public static string ApplicationDirectory
		{
			get
			{
				// Uses the file path of the current process's main executable, not the working
				// directory.
				return new FileInfo(Process.GetCurrentProcess().MainModule.FileName).DirectoryName;
			}
		}
		
		/// <summary>
		/// Folds the parts left to right through Path.Combine, so a later rooted part replaces
		/// everything before it; no parts gives "".
		/// </summary>
		public static string Combine(params string[] pathParts)
		{
			string output = "";
			if (pathParts.Length > 0)
			{
				output = pathParts[0];
				for (int i = 1; i < pathParts.Length; i++)
				{
					output = Path.Combine(output, pathParts[i]);
				}
			}
			return output;
		}
	}
}

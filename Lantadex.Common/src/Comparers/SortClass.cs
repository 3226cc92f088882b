/*
 * Holds one sort level for PropertyComparer: the name of the property to compare and the direction
 * to sort it in.
 */
namespace Lantadex.Common.Comparers
{
	public class SortClass
	{
		public SortClass(string SortColumn, SortDirection SortDirection)
		{
			this.SortColumn = SortColumn;
			this.SortDirection = SortDirection;
		}
		#region delaration section

		private string _sortColumn;

		public string SortColumn
		{
			get { return _sortColumn; }
			set { _sortColumn = value; }
		}

		private SortDirection _sortDirection;

		public SortDirection SortDirection
		{
			get { return _sortDirection; }
			set { _sortDirection = value; }
		}

		#endregion
	}

	/// <summary>
	/// Directions start at 1, so default(SortDirection) is 0 and equals neither member.
	/// </summary>
	public enum SortDirection
	{
		Ascending = 1,
		Descending = 2
	}
}

/*
 * Orders objects by one or more public properties read through reflection, for sorting with the
 * non-generic IComparer. Compare starts at the first SortClass, and CheckSort moves on to the next
 * level only when the current level ties. Each level names a property and a direction. The
 * comparer keeps the list it is given, so changes to that list change later comparisons.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Lantadex.Common.Comparers
{
	public class PropertyComparer : IComparer
	{

		#region Declaration Section

		/// <summary>
		/// Sort levels in priority order; index 0 decides first.
		/// </summary>
		private List<SortClass> _sortClasses;

		public List<SortClass> SortClasses
		{
			get { return _sortClasses; }
		}

		#endregion

		#region Construction and Destruction

		public PropertyComparer()
		{
			_sortClasses = new List<SortClass>();
		}

		/// <summary>
		/// Keeps the caller's list itself rather than a copy.
		/// </summary>
		public PropertyComparer(List<SortClass> SortClasses)
		{
			_sortClasses = SortClasses;
		}

		public PropertyComparer(string SortColumn, SortDirection SortDirection)
		{
			_sortClasses = new List<SortClass>();
			_sortClasses.Add(new SortClass(SortColumn, SortDirection));
		}

		#endregion

		#region Implementation of IComparer

		public int Compare(object x, object y)
		{
			if (SortClasses.Count == 0)
			{
				return 0;
			}
			else
				return CheckSort(0, x, y);
		}

		#endregion

		#region Private Utility Foundation

		/// <summary>
		/// Compares the two objects on the property at SortLevel. For levels [(Name, Ascending),
		/// (Age, Descending)], two objects with the same Name fall through to Age compared in
		/// reverse. A level past the end of the list returns 0.
		/// </summary>
		private int CheckSort(int SortLevel, object MyObject1, object MyObject2)
		{
			int ReturnValue = 0;
			if (SortClasses.Count - 1 >= SortLevel)
			{
				// The property is looked up on each object's own runtime type, so the two objects
				// may be of different classes if both have the named property.
				object MyValue1 = MyObject1.GetType().GetProperty(SortClasses[SortLevel].SortColumn).GetValue(MyObject1,null);
				object MyValue2 = MyObject2.GetType().GetProperty(SortClasses[SortLevel].SortColumn).GetValue(MyObject2,null);
				if (MyValue1 == MyValue2)
				{
					ReturnValue = 0;
				}
				else
				{
					// Any direction other than Ascending, including the unset value 0, is handled
					// as descending.
					if (SortClasses[SortLevel].SortDirection == SortDirection.Ascending)
					{
						if (MyValue1 == null)
						{
							 ReturnValue = -1;
						}
						else
						{
							// Property values must implement IComparable for this cast to succeed.
							ReturnValue = ((IComparable)MyValue1).CompareTo(MyValue2);
						}
					}
					else
					{
						if (MyValue2 == null)
						{
							ReturnValue = -1;
						}
						else
						{
							// Descending swaps the operands so that larger values come first.
							ReturnValue = ((IComparable)MyValue2).CompareTo(MyValue1);
						}
					}
				}

				if (ReturnValue == 0)
				{
					ReturnValue =  CheckSort(SortLevel + 1, MyObject1, MyObject2);
				}
			}
			return ReturnValue;
		}

		#endregion

	}
}

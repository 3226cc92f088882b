/*
 * Stores a length that is either a fixed number or a whole-number percentage of a parent length,
 * parsed from text such as "120" or "25%". Each string constructor starts from absolute zero and
 * then parses; one falls back to a default on failure. GetActualSize resolves percentages against
 * the parent's size.
 */
using System;

namespace ImageTemplateNet
{
	public enum SizeType
	{
		Absolute,
		Pecentage
	}
	public struct Dimension
	{
		private SizeType m_SizeType;
		private int m_Size;
		
		public Dimension(SizeType sizeType, int size)
		{
			m_SizeType=sizeType;
			m_Size=size;
		}

		/// <summary>
		/// Never throws: null, a bare "%" or text that is not a number gives an absolute
		/// defaultSize, so ("abc", 10) gives 10.
		/// </summary>
		public Dimension(string value, int defaultSize)
		{
			try
			{
				m_Size = 0;
				m_SizeType = SizeType.Absolute;
				SetValue(value);
			}
			catch(Exception ex)
			{
				m_SizeType=SizeType.Absolute;
				m_Size=defaultSize;
			}
		}
		/// <summary>
		/// Parse errors reach the caller.
		/// </summary>
		public Dimension(string value)
		{
			m_Size = 0;
			m_SizeType = SizeType.Absolute;
			SetValue(value);
		}

		public bool IsEmpty
		{
			// Zero and negative sizes both count as empty.
			get{return m_Size<=0;}
		}



		
		public string ToString()
		{
			if(m_SizeType==SizeType.Pecentage)
			{
				return m_Size+"%";
			}
			else
			{
				return m_Size.ToString();
			}
		}

		public int GetActualSize(int parentSize)
		{
			if(m_SizeType== SizeType.Pecentage)
			{//do a percentage function
				// Truncates toward zero, so "50%" of 301 is 150.5 and returns 150.
				return (int)(((float)m_Size/(float)100)*parentSize);
			}
			else
			{
				return m_Size;
			}
		}




		public SizeType SizeType
		{
			get{return m_SizeType;}
			set{m_SizeType=value;}
		}
		public int Size
		{
			get{return m_Size;}
			set{m_Size=value;}
		}



		/// <summary>
		/// Removes one trailing % to mark a percentage, so "25%" gives 25 percent. Size is set
		/// before the type, so a failed conversion changes neither field.
		/// </summary>
		private void SetValue(string value)
		{
			if (value != null)
			{
				SizeType type = SizeType.Absolute;
				if(value.EndsWith("%"))
				{
					type = SizeType.Pecentage;
					value = value.Substring(0, value.Length - 1);
				}
				if (value.Length == 0)
				{
					throw new ArgumentException("The value '" + value + " does not contain a number");
				}
				Size = Convert.ToInt32(value);
				SizeType = type;
			}
			else
			{
				throw new ArgumentNullException("The value is null");
			}

		}
	}
}

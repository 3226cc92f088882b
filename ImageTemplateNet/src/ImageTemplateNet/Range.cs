namespace ImageTemplateNet
{
	/// <summary>
	/// A span from Start to End, such as the angles a panel may be turned by.
	/// </summary>
	public class Range<T> : IRange<T>
	{
		private T m_Start;
		private T m_End;

		public Range(T start, T end)
		{
			m_Start=start;
			m_End=end;
		}

		public T Start
		{
			get{return m_Start;}
		}
		public T End
		{
			get{return m_End;}
		}
	}
}

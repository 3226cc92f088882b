using System.Drawing;

namespace ImageTemplateNet
{
	/// <summary>
	/// The settings that every element shares: its id, position, size and timing. Width and Height
	/// keep a '%' suffix, which makes them a percentage of the parent's size.
	/// </summary>
	public abstract class ElementConfig
	{
		private ElementConfig m_ParentElement;
		private string m_Id;
		private int m_X;
		private int m_Y;
		private Dimension m_WidthSetting;
		private Dimension m_HeightSetting;
		private uint m_Duration;
		private Color m_BackgroundColor;

		public ElementConfig(ElementConfig parent)
		{
			m_ParentElement=parent;
		}

		public ElementConfig ParentElement
		{
			get{return m_ParentElement;}
		}
		public string Id
		{
			get{return m_Id;}
			set{m_Id=value;}
		}
		public int X
		{
			get{return m_X;}
			set{m_X=value;}
		}
		public int Y
		{
			get{return m_Y;}
			set{m_Y=value;}
		}
		public string Width
		{
			get{return m_WidthSetting.ToString();}
			set{m_WidthSetting=new Dimension(value,0);}
		}
		public string Height
		{
			get{return m_HeightSetting.ToString();}
			set{m_HeightSetting=new Dimension(value,0);}
		}
		public Dimension WidthSetting
		{
			get{return m_WidthSetting;}
		}
		public Dimension HeightSetting
		{
			get{return m_HeightSetting;}
		}
		/// <summary>
		/// How long the element shows as a frame of an animation, in milliseconds.
		/// </summary>
		public uint Duration
		{
			get{return m_Duration;}
			set{m_Duration=value;}
		}
		public Color BackgroundColor
		{
			get{return m_BackgroundColor;}
			set{m_BackgroundColor=value;}
		}

		/// <summary>
		/// The size with percentages taken of the parent's size; with no parent a percentage is of 0.
		/// </summary>
		public Size Size
		{
			get
			{
				Size parentSize=(m_ParentElement==null) ? Size.Empty : m_ParentElement.Size;
				return new Size(m_WidthSetting.GetActualSize(parentSize.Width),m_HeightSetting.GetActualSize(parentSize.Height));
			}
		}
		public Rectangle Bounds
		{
			get{return new Rectangle(new Point(m_X,m_Y),Size);}
		}
		public RectangleF FBounds
		{
			get{return new RectangleF(new PointF(m_X,m_Y),Size);}
		}

		/// <summary>
		/// The bounds with percentages taken of the given size.
		/// </summary>
		public Rectangle GetBounds(Size size)
		{
			return new Rectangle(m_X,m_Y,m_WidthSetting.GetActualSize(size.Width),m_HeightSetting.GetActualSize(size.Height));
		}

		public abstract ElementConfig Clone();
	}
}

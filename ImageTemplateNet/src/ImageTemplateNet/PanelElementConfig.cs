/*
 * Holds the settings of a panel element on top of the shared position, size and timing: an angle
 * range with a random-angle direction, a drop shadow offset, padding and colour, and a border
 * width and colour. Clone builds a copy that keeps the same parent, so percentage sizes still
 * resolve against it.
 */
using System.Drawing;

namespace ImageTemplateNet
{
	public class PanelElementConfig: ElementConfig
	{
		private Range<float> m_Angle;
		/// <summary>
		/// These fields start from set defaults rather than zero or the empty colour: Single for
		/// the angle direction, gray for the shadow and black for the border.
		/// </summary>
		private RandomAngleDirection m_RandomAngleDirection=RandomAngleDirection.Single;
		private int m_DropShadowX;
		private int m_DropShadowY;
		private int m_DropShadowBottomPadding;
		private Color m_DropShadowColor=Color.Gray;
		private int m_BorderWidth;
		private Color m_BorderColor=Color.Black;

		public PanelElementConfig(ElementConfig parent) : base(parent)
		{

		}

		/// <summary>
		/// A fixed angle when Start and End are equal, else a random one between them.
		/// </summary>
		public Range<float> Angle
		{
			get{return m_Angle;}
			set{m_Angle=value;}
		}
		public RandomAngleDirection RandomAngleDirection
		{
			get{return m_RandomAngleDirection;}
			set{m_RandomAngleDirection=value;}
		}
		public int DropShadowX
		{
			get{return m_DropShadowX;}
			set{m_DropShadowX=value;}
		}
		public int DropShadowY
		{
			get{return m_DropShadowY;}
			set{m_DropShadowY=value;}
		}
		public int DropShadowBottomPadding
		{
			get{return m_DropShadowBottomPadding;}
			set{m_DropShadowBottomPadding=value;}
		}
		public Color DropShadowColor
		{
			get{return m_DropShadowColor;}
			set{m_DropShadowColor=value;}
		}
		public int BorderWidth
		{
			get{return m_BorderWidth;}
			set{m_BorderWidth=value;}
		}
		public Color BorderColor
		{
			get{return m_BorderColor;}
			set{m_BorderColor=value;}
		}

		#region ElementConfig Members

		public override ElementConfig Clone()
		{
			PanelElementConfig pec=new PanelElementConfig(this.ParentElement);
			pec.Id=this.Id;
			pec.X=this.X;
			pec.Y=this.Y;
			// Width and Height are copied through their string form, so the copy parses its own
			// Dimension from the text instead of reusing the source's.
			pec.Width=this.Width;
			pec.Height=this.Height;
			pec.Duration=this.Duration;
			pec.BackgroundColor=this.BackgroundColor;
			// The Range instance is shared, not copied; it has only getters, so neither panel can
			// change the other's angle through it.
			pec.Angle=this.Angle;
			pec.RandomAngleDirection=this.RandomAngleDirection;
			pec.DropShadowX=this.DropShadowX;
			pec.DropShadowY=this.DropShadowY;
			pec.DropShadowBottomPadding=this.DropShadowBottomPadding;
			pec.DropShadowColor=this.DropShadowColor;
			pec.BorderWidth=this.BorderWidth;
			pec.BorderColor=this.BorderColor;

			return pec;
		}

		#endregion
	}
}

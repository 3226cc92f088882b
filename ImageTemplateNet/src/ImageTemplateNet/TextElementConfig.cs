/*
 * Holds the settings for drawing a text element and turns them into GDI+ objects. Its plain
 * properties can be set by name from configuration parameters. FontStyle, Font and GetStringFormat
 * rebuild their results from the current fields on every call. Clone copies every setting into a
 * new config that shares the same parent.
 */
using Lantadex.Drawing;
using System.Drawing;
namespace ImageTemplateNet
{
	public class TextElementConfig: ElementConfig
	{
		private string m_Text;
		private FontFamily m_FontFamily;
		private float m_FontSize;
		/// <summary>
		/// Both alignments start at Near, so text is placed at the top-left unless configured
		/// otherwise.
		/// </summary>
		private StringAlignment m_Alignment=StringAlignment.Near;
		private StringAlignment m_LineAlignment=StringAlignment.Near;
		private Color m_ForeColor;
		private TextOverflow m_Overflow;
		private TextContentType m_ContentType;
		private bool m_Bold=false;
		private bool m_Italic=false;
		private bool m_Strikeout=false;
		private bool m_Underline=false;
		
		/// <summary>
		/// The minimum size defaults to 6 and auto-fit is off until set.
		/// </summary>
		private float m_MinimumFontSize=6;
		private bool m_AutoFit=false;


		public TextElementConfig(ElementConfig parent) : base(parent)
		{

		}

		public TextContentType ContentType
		{
			get{return m_ContentType;}
			set{ m_ContentType=value;}
		}
		public TextOverflow Overflow
		{
			get{return m_Overflow;}
			set{m_Overflow=value;}
		}
		
		public FontStyle FontStyle
		{
			get
			{
				// Starts at Regular, which has no flags. Bold assigns and the other flags OR in,
				// so Bold plus Underline gives Bold|Underline, and no flags set leaves Regular.
				FontStyle fs= FontStyle.Regular;
				if(m_Bold)
				{
					fs=FontStyle.Bold;
				}
				if(m_Italic)
				{
					fs |=FontStyle.Italic;
				}
				if(m_Strikeout)
				{
					fs |=FontStyle.Strikeout;
				}
				if(m_Underline)
				{
					fs |=FontStyle.Underline;
				}
				return fs;
			}
		}

		public bool Bold
		{
			get{return m_Bold;}
			set{m_Bold=value;}
		}
		public bool Italic
		{
			get{return m_Italic;}
			set{m_Italic=value;}
		}
		public bool Strikeout
		{
			get{return m_Strikeout;}
			set{m_Strikeout=value;}
		}
		public bool Underline
		{
			get{return m_Underline;}
			set{m_Underline=value;}
		}



		public StringAlignment LineAlignment
		{
			get{return m_LineAlignment;}
			set{m_LineAlignment=value;}
		}

		public StringAlignment Alignment
		{
			get{return m_Alignment;}
			set{m_Alignment=value;}
		}
		
		public Color ForeColor
		{
			get{return m_ForeColor;}
			set{m_ForeColor=value;}
		}

		public FontFamily FontFamily
		{
			get{return m_FontFamily;}
			set{m_FontFamily=value;}
		}
		public float FontSize
		{
			get{return m_FontSize;}
			set{m_FontSize=value;}
		}


		public float MinimumFontSize
		{
			get{return m_MinimumFontSize;}
			set{m_MinimumFontSize=value;}
		}
		public bool AutoFit
		{
			get{return m_AutoFit;}
			set{m_AutoFit=value;}
		}

		public string Text
		{
			get{return m_Text;}
			set{m_Text=value;}
		}

		public Font Font
		{
			get
			{
				// Each read creates a new Font from the current family, size and style, measured
				// in points. The caller owns the returned object.
				return new Font(m_FontFamily,m_FontSize,FontStyle,GraphicsUnit.Point);
			}
		}
 
		#region ElementConfig Members

		public override ElementConfig Clone()
		{
			// Copies id, position, size, duration, text, font and layout settings. The same
			// FontFamily object is shared by both configs rather than duplicated.
			TextElementConfig tec=new TextElementConfig(this.ParentElement);
			tec.Id=this.Id;
			tec.X=this.X;
			tec.Y=this.Y;
			tec.Width=this.Width;
			tec.Height=this.Height;
			tec.Duration=this.Duration;
			tec.FontFamily=this.FontFamily;
			tec.FontSize=this.FontSize;
			tec.ForeColor=this.ForeColor;
			tec.Alignment=this.Alignment;
			tec.LineAlignment=this.LineAlignment;
			tec.Text=this.Text;
			tec.Overflow=this.m_Overflow;
			tec.Bold=this.Bold;
			tec.Italic=this.Italic;
			tec.Strikeout=this.Strikeout;
			tec.Underline=this.Underline;
			tec.AutoFit=this.AutoFit;
			tec.MinimumFontSize=this.MinimumFontSize;
			tec.ContentType=this.ContentType;

			return tec;
		}

		#endregion

		public StringFormat GetStringFormat()
		{
			// Each call returns a new StringFormat set from Alignment (horizontal) and
			// LineAlignment (vertical).
			StringFormat sf=new StringFormat();
			
			sf.Alignment=Alignment;
			sf.LineAlignment=LineAlignment;
			

			return sf;
		}


	}
}

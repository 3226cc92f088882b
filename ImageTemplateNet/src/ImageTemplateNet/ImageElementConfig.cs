using System.Drawing;
using System.Windows.Forms;

namespace ImageTemplateNet
{
	public class ImageElementConfig: ElementConfig
	{
		private string m_ImageUrl;
		private string m_DefaultImageUrl;
		private string m_BaseImageDir;
		private string[] m_Parameters;
		private PictureBoxSizeMode m_SizeMode;
		/// <summary>
		/// Left at 0, none of the named alignments, the image takes the whole box.
		/// </summary>
		private ContentAlignment m_ContentAlignment;

		public ImageElementConfig(ElementConfig parent) : base(parent)
		{

		}

		/// <summary>
		/// A string template: $DefaultImageDir$, $param1$..., $config.X$ and $template.Id$ are filled in.
		/// </summary>
		public string ImageUrl
		{
			get{return m_ImageUrl;}
			set{m_ImageUrl=value;}
		}
		[DesignTimeProperty]
		public string DefaultImageUrl
		{
			get{return m_DefaultImageUrl;}
			set{m_DefaultImageUrl=value;}
		}
		[DesignTimeProperty]
		public string BaseImageDir
		{
			get{return m_BaseImageDir;}
			set{m_BaseImageDir=value;}
		}
		public string[] Parameters
		{
			get{return m_Parameters;}
			set{m_Parameters=value;}
		}
		public PictureBoxSizeMode SizeMode
		{
			get{return m_SizeMode;}
			set{m_SizeMode=value;}
		}
		public ContentAlignment ContentAlignment
		{
			get{return m_ContentAlignment;}
			set{m_ContentAlignment=value;}
		}

		#region ElementConfig Members

		/// <summary>
		/// The parameters are copied too, so a request that fills them leaves the template alone.
		/// </summary>
		public override ElementConfig Clone()
		{
			ImageElementConfig iec=new ImageElementConfig(this.ParentElement);
			iec.Id=this.Id;
			iec.X=this.X;
			iec.Y=this.Y;
			iec.Width=this.Width;
			iec.Height=this.Height;
			iec.Duration=this.Duration;
			iec.BackgroundColor=this.BackgroundColor;
			iec.ImageUrl=this.ImageUrl;
			iec.DefaultImageUrl=this.DefaultImageUrl;
			iec.BaseImageDir=this.BaseImageDir;
			iec.Parameters=(this.Parameters==null) ? null : (string[])this.Parameters.Clone();
			iec.SizeMode=this.SizeMode;
			iec.ContentAlignment=this.ContentAlignment;

			return iec;
		}

		#endregion
	}
}

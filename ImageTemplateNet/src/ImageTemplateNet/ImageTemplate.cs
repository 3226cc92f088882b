using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Drawing;
using System.IO;

namespace ImageTemplateNet
{
	/// <summary>
	/// Contains all of the information about the image that is to be drawn.  This object is the hub
	/// of information, and is passed from element to element so anything that is drawable is accesible
	/// from an Element.
	/// </summary>
	public class ImageTemplate
	{
        #region Fields
        /// <summary>
        /// Holds the page settings and the tree of element holders; GetTemplate hands out the same
        /// instance to every caller.
        /// </summary>
        private string m_Id;
		private int m_Width;
		private int m_Height;
		private Color m_BackgroundColor;
		private ImageFormat m_ImageFormat;
		private float m_Rotation;
		private bool m_IsAnimation;
		private DirectoryInfo m_BaseDirectory;
		private DirectoryInfo m_ImageDirectory;
		private List<TemplateElementHolder> m_Elements = new List<TemplateElementHolder>();
		private float m_FrameRate;
		/// <summary>
		/// The manager always sets this from the config, using Pixel when it is not given.
		/// </summary>
		private GraphicsUnit m_GraphicsUnit = GraphicsUnit.Pixel;
        #endregion

        #region creator
        public ImageTemplate(DirectoryInfo baseDirectory)
		{
			m_BaseDirectory=baseDirectory;
		}
        #endregion
        #region Properties

        public DirectoryInfo BaseDirectory
		{
			get{return m_BaseDirectory;}
		}
		public DirectoryInfo ImageDirectory
		{
			get{return m_ImageDirectory;}
			set{m_ImageDirectory=value;}
		}

		public List<TemplateElementHolder> Elements
		{
			get{return m_Elements;}
		}
		public bool IsAnimation
		{
			get{return m_IsAnimation;}
			set{m_IsAnimation=value;}
		}
		public float FrameRate
		{
			get{return m_FrameRate;}
			set{m_FrameRate=value;}
		}

		public float Rotation
		{
			get{return m_Rotation;}
			set{m_Rotation=value;}
		}


		public string Id
		{
			get{return m_Id;}
			set{m_Id=value;}
		}

		
		public GraphicsUnit GraphicsUnit
		{
			get{return m_GraphicsUnit;}
			set{m_GraphicsUnit=value;}
		}

		

		public ImageFormat ImageFormat
		{
			get{return m_ImageFormat;}
			set{m_ImageFormat=value;}
		}

		public int Width
		{
			get{return m_Width;}
			set{ m_Width = value;}
		}
		public int Height
		{
			get{return m_Height;}
			set{m_Height = value;}
		}
		public Color BackgroundColor
		{
			get{return m_BackgroundColor;}
			set{m_BackgroundColor = value;}
		}
        #endregion
       
        #region Methods
        /// <summary>
		/// Gets the template element configuration for a specified element.. (Depth does not matter, and the
		/// 'parent' child element will not be requested the first time - it will be the second time the method
		/// is recursively called.
		/// </summary>
		/// <param name="elementId"></param>
		/// <returns></returns>
		public TemplateElementHolder GetElementHolderById(string elementId)
		{
			return GetElementHolderById(Elements,elementId);
		}
		#endregion
		/// <summary>
		/// Depth-first search that returns the first holder in document order whose Id matches. Ids
		/// are compared by exact, case sensitive string match.
		/// </summary>
		protected TemplateElementHolder GetElementHolderById(List<TemplateElementHolder> elements, string elementId)
		{
			foreach (TemplateElementHolder teh in elements)
			{
                if (teh.Config.Id == elementId)
                {
                    return teh;
                }
                TemplateElementHolder childHolder = GetElementHolderById(teh.ChildElements, elementId);
                if (childHolder != null)
                {
                    return childHolder;
                }
            }
            return null;
		}
	}
}

/*
 * Bundles what one element needs while drawing: the Graphics surface, the owning template, its own
 * and its parent's config, its child holders and the output image size. Every value is set once in
 * the constructor and exposed read-only. GetBounds resolves the element's rectangle through its
 * config.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;

namespace ImageTemplateNet
{
	/// <summary>
	/// Maintains a configuration variable to be used upon
	/// drawing an element
	/// </summary>
	public class DrawContext
	{
        #region Fields
        Graphics m_Graphics;
		ImageTemplate m_Template;
		ElementConfig m_ElementConfig;
		ElementConfig m_ParentElement;
		List<TemplateElementHolder> m_ElementChildren;
		Size m_ImageSize;
        #endregion
        
        #region Creators
        public DrawContext(Graphics graphics, ImageTemplate template, 
			ElementConfig parentElement,
			ElementConfig elementConfig, 
			List<TemplateElementHolder> elementChildren,
			Size imageSize)
		{
			m_Graphics=graphics;
			m_Template=template;
			m_ParentElement=parentElement;
			m_ElementConfig=elementConfig;
			m_ElementChildren=elementChildren;
			m_ImageSize=imageSize;
		}
        #endregion
        
        #region Methods
        /// <summary>
        /// The rectangle depends on the image size given at construction, not on the Graphics
        /// surface.
        /// </summary>
        public Rectangle GetBounds()
		{
			return m_ElementConfig.GetBounds(m_ImageSize);
		}
        #endregion
        
        #region Accessors
        public Size ImageSize
		{
			get{return m_ImageSize;}
		}
        public Graphics Graphics
		{
			get{return m_Graphics;}
		}
        public ImageTemplate Template
		{
			get{return m_Template;}
		}
        public ElementConfig ElementConfig
		{
			get{return m_ElementConfig;}
		}
        public ElementConfig ParentElement
		{
			get { return m_ParentElement; }
		}
        public List<TemplateElementHolder> ElementChildren
		{
			get{return m_ElementChildren;}
		}
        #endregion
	}
}

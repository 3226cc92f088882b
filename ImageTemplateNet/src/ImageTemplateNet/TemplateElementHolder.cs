using System.Collections.Generic;

namespace ImageTemplateNet
{
	/// <summary>
	/// Handles a template element (a drawable object) along with the values used to create its configuration.
	/// </summary>
	public class TemplateElementHolder
	{
		/// <summary>
		/// Pairs a drawable element with its config and children; the template tree is built from
		/// these holders.
		/// </summary>
		private ElementConfig m_Config;
		//The actual element
		private TemplateElement m_Element=null;
		private List<TemplateElementHolder> m_ChildElements;

		public TemplateElementHolder(TemplateElement element,ElementConfig config, List<TemplateElementHolder> childElements)
		{
			m_Element = element;
			m_Config = config;
			m_ChildElements = childElements;
		}
		/// <summary>
		/// A collection of the child elements of this element.
		/// </summary>
		public List<TemplateElementHolder> ChildElements
		{
			// Never null when built by ImageTemplateManager, which always passes a list even if it
			// is empty.
			get{return m_ChildElements;}
		}
		public ElementConfig Config
		{
			get { return m_Config; }
		}
		public TemplateElement Element
		{
			get{return m_Element;}
		}

	}
}

/*
 * Reads the attributes config, imageCacheDir and defaultCacheTimeSeconds from an XML configuration
 * section and passes them as strings to a new ImageTemplateConfiguration, which becomes the
 * section's value. All three are requested as required, so if any one is absent, loading the
 * section fails with a ConfigurationException.
 */
using System.Configuration;
using System.Xml;

namespace ImageTemplateNet
{
    public class ImageGenerationConfigurationSectionHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            ImageTemplateConfiguration config = new ImageTemplateConfiguration(
                this.getConfigAttribute(section, "config", true),
                this.getConfigAttribute(section, "imageCacheDir", true),
                this.getConfigAttribute(section, "defaultCacheTimeSeconds", true));
            return config;
        }

        /// <summary>
        /// Returns the attribute's raw string. Null is returned only when the attribute is absent
        /// and not required.
        /// </summary>
        private string getConfigAttribute(XmlNode section, string attributeName, bool required)
        {
            XmlAttribute att = section.Attributes[attributeName];
            if (att == null)
            {
                if (required)
                {
                    throw new ConfigurationException("The required attribute '" + attributeName + "' is missing");
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return att.Value;
            }
        }
    }
}

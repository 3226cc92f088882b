using System.Configuration;
using System;
using System.Xml;
using log4net;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Lantadex.Common.Xml;
using System.Drawing;
using Lantadex.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web;

namespace ImageTemplateNet
{
    /// <summary>
    /// A Singleton class that Manages templates that were created from the ImageTemplateNetConfiguration.
    /// This class mainly parses the configuration sections, and keeps a collection of templates that were
    /// parsed.. as well as maintaining a name and image type to type dictionary which is used when parsing
    /// templates.
    /// </summary>
    public class ImageTemplateManager
    {
        //a static singleton instance of this class that is delivered from the Instance property. See the Instance property for details.
        private static ImageTemplateManager _instance;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first Instance call always loads.
        /// </summary>
        private static DateTime lastConfigLoadTime;

        //Retain a log object
        private static readonly ILog log = LogManager.GetLogger(typeof(ImageTemplateManager));

        //Dictionary to hold the "element name" to the actual type of the element object
        Dictionary<string, ElementType> elementTypes = new Dictionary<string, ElementType>();
        //Dictionary to hold the templates we have read from the configuration
        Dictionary<string, ImageTemplate> templates = new Dictionary<string, ImageTemplate>();

        /// <summary>
        /// Creates a new ImageTemplateManager based on a configuration file.  Note that this is a protected methoid
        /// and users will need to retrieve the current instance by using the ImageTemplateManager.Instance property.
        /// </summary>
        /// <param name="configPath"></param>
        protected ImageTemplateManager(string configPath)
        {
            //The config file and how it relates to relative paths, like images
            FileInfo configInfo = new FileInfo(configPath);

            // Any load or parse failure escapes the constructor, so Instance throws and the
            // previous instance is replaced only after a successful load.
            XmlDocument doc = new XmlDocument();
            doc.Load(configPath);

            //Read all of the "element types" from the ImageTemplateNetConfiguration
            XmlNodeList elementTypeNode = doc.GetElementsByTagName("elementType");
            foreach (XmlNode node in elementTypeNode)
            {
                ElementType etype = new ElementType();

                // Type.GetType returns null for a name it cannot resolve; the failure shows up
                // later, when Activator.CreateInstance runs.
                etype.Element=Type.GetType(node.Attributes["elementClass"].Value);
                etype.Config=Type.GetType(node.Attributes["configClass"].Value);
                
                // Ids are lower cased, so element type lookups ignore case. A duplicate id makes
                // Add throw and abort the load.
                elementTypes.Add(node.Attributes["id"].Value.ToLower(),etype);
            }

            //read in the templates that the user defined
            XmlNodeList templateNodes = doc.GetElementsByTagName("template");
            foreach (XmlElement templateNode in templateNodes)
            {
                // Settings are read from the template node itself unless a configSource file
                // exists.
                XmlElement readConfigFrom=templateNode;

                string id = templateNode.Attributes["id"].Value;

                //the base directory that all of the elements use.. this defaults to the directory that contains
                //the configuration file.
                DirectoryInfo baseDirInfo=configInfo.Directory;
                // A configSource path that does not exist is ignored without notice, and the
                // inline node is used instead.
                if (templateNode.Attributes["configSource"] != null)
                { //if we are loading from an external configuration file..
                    string configDoc = templateNode.Attributes["configSource"].Value;
                    // Relative configSource paths are resolved against the main config file's
                    // directory.
                    configDoc = Path.Combine(configInfo.DirectoryName, configDoc);

                    FileInfo fileTest = new FileInfo(configDoc);
                    if ( fileTest.Exists)
                    {
                        XmlDocument configFromFileDoc = new XmlDocument();
                        configFromFileDoc.Load(configDoc);
                        readConfigFrom = configFromFileDoc.DocumentElement;
                        // Assets then resolve relative to the external file's folder.
                        baseDirInfo = fileTest.Directory;
                    }
                }

                // An explicit baseDirectory overrides both defaults and is used as given.
                if (readConfigFrom.Attributes["baseDirectory"] != null)
                {
                    baseDirInfo = new DirectoryInfo(readConfigFrom.Attributes["baseDirectory"].Value);
                }

                ImageTemplate template=new ImageTemplate(baseDirInfo);
                template.Id = id;

                #region Get generic Image Template settings
                template.Width = GetElementValueAsInt(readConfigFrom.Attributes["width"],0);
                template.Height = GetElementValueAsInt(readConfigFrom.Attributes["height"], 0);
                template.ImageFormat = GetElementValueAsImageFormat(readConfigFrom.Attributes["imageFormat"], ImageFormat.Jpeg);
                // backgroundColor is required; if it is missing, .Value on a null attribute
                // throws.
                template.BackgroundColor = ColorUtility.GetColor(readConfigFrom.Attributes["backgroundColor"].Value);
                // The value must match a GraphicsUnit name exactly, or Enum.Parse throws.
                template.GraphicsUnit = (GraphicsUnit)Enum.Parse(typeof(GraphicsUnit), GetElementValue(readConfigFrom.Attributes["graphicsUnit"], "Pixel"));
                template.Rotation = GetElementValueAsFloat(readConfigFrom.Attributes["rotation"], 0);
                template.IsAnimation = GetElementValueAsBoolean(readConfigFrom.Attributes["isAnimation"], false);
                template.FrameRate = GetElementValueAsInt(readConfigFrom.Attributes["frameRate"], 25);
                #endregion

                // Only direct "element" children become top level elements; text, comments and
                // other tags are skipped.
                foreach (XmlNode templateChildNode in readConfigFrom.ChildNodes)
                {
                    if (templateChildNode is XmlElement)
                    {
                        XmlElement tmpElement = (XmlElement)templateChildNode;
                        if (templateChildNode.LocalName == "element")
                        {
                            // Holders whose type id is not registered come back null and are
                            // dropped.
                            TemplateElementHolder holder = GetTemplateElementHolder(configInfo, null, tmpElement);
                            if (holder != null)
                            {
                                template.Elements.Add(holder);
                            }
                        }
                    }
                }

                // A duplicate template id makes Add throw and aborts the whole load.
                templates.Add(template.Id, template);
            }
        }
        
        /// <summary>
        /// Builds one element and, recursively, its nested "element" children, passing this config
        /// as their parent.
        /// </summary>
        private TemplateElementHolder GetTemplateElementHolder(FileInfo configFile, ElementConfig parentConfig, XmlElement templateChildNode)
        {
            string id = GetElementValue(templateChildNode.Attributes["id"]);
            // x, y and type are required; if any is missing, .Value throws.
            int x = Convert.ToInt32(templateChildNode.Attributes["x"].Value);
            int y = Convert.ToInt32(templateChildNode.Attributes["y"].Value);
            // Width and height stay strings so they can carry a "%" suffix.
            string width = GetElementValueAsString(templateChildNode.Attributes["width"], "0");
            string height = GetElementValueAsString(templateChildNode.Attributes["height"], "0");
            // A negative duration wraps around when cast to uint; for example -1 becomes
            // 4294967295.
            uint duration = (uint)GetElementValueAsInt(templateChildNode.Attributes["duration"], 0);
            // rotation is parsed but never set on the config.
            float rotation = GetElementValueAsFloat(templateChildNode.Attributes["rotation"], 0);
            Color backColor = GetElementValueAsColor(templateChildNode.Attributes["backgroundColor"], Color.Transparent);

            string type = templateChildNode.Attributes["type"].Value;
            ElementType elementType;
            if (elementTypes.TryGetValue(type.ToLower(), out elementType))
            {
                Type configType = elementType.Config;
                //A Configuration for this element
                ElementConfig config = (ElementConfig)Activator.CreateInstance(configType,parentConfig);
                //The actual element
                TemplateElement te = (TemplateElement)Activator.CreateInstance(elementType.Element);

                config.Id = id;
                config.X = x;
                config.Y = y;
                config.Width = width;
                config.Height = height;
                config.Duration = duration;
                
                config.BackgroundColor = backColor;

                //set up the parameters of this template element
                XmlElement parameterNode = templateChildNode["parameters"];
                if (parameterNode != null)
                {
                    // Each parameter name must match a public settable property of the concrete
                    // config type; unknown names are skipped inside setConvertedValue.
                    IDictionary parameters = XmlUtils.GetNodesAsDictionary(parameterNode);
                    foreach (string paramName in parameters.Keys)
                    {
                        //try to get the value and set it like a variable in the form of varname="varval";
                        setConvertedValue((string)parameters[paramName],config.GetType().GetProperty(paramName),config);
                    }
                }
                List<TemplateElementHolder> childElements = new List<TemplateElementHolder>();
                //Load any child elements..
                foreach (XmlNode childChildNode in templateChildNode.ChildNodes)
                {
                    if (childChildNode is XmlElement)
                    {
                        if (childChildNode.LocalName == "element")
                        {
                            XmlElement childChildElement = (XmlElement)childChildNode;
                            TemplateElementHolder childElementHolder = GetTemplateElementHolder(configFile, config, childChildElement);
                            if (childElementHolder != null)
                            {
                                childElements.Add(childElementHolder);
                            }
                        }
                    }
                }
                return new TemplateElementHolder(te, config, childElements);
            }
            else 
                return null;
        }

        #region Private GetElementValue methods.. like GetElementValueAsX
        /// <summary>
        /// Returns null when the attribute is absent.
        /// </summary>
        private string GetElementValue(XmlAttribute attrib)
        {
            return GetElementValue(attrib, null);
        }
        private Color GetElementValueAsColor(XmlAttribute attrib, Color defaultValue)
        {
            if (attrib != null)
            {
                return ColorUtility.GetColor(attrib.Value);
            }
            return defaultValue;
        }
        /// <summary>
        /// A present but unknown format name throws instead of falling back to the default.
        /// </summary>
        private ImageFormat GetElementValueAsImageFormat(XmlAttribute attrib, ImageFormat defaultValue)
        {
            if (attrib != null)
            {
                ImageFormatConverter conv = new ImageFormatConverter();
                return (ImageFormat)conv.ConvertFromString(attrib.Value);
            }
            return defaultValue;
        }
        private string GetElementValueAsString(XmlAttribute attrib, string defaultValue)
        {
            if (attrib != null)
            {
                return attrib.Value;
            }
            return defaultValue;
        }
        private Dimension GetElementValueAsDimension(XmlAttribute attrib, int defaultValue)
        {
            if (attrib != null)
            {
                return new Dimension(attrib.Value, defaultValue);
            }
            return new Dimension(SizeType.Absolute, defaultValue);
        }
        /// <summary>
        /// A present but unparsable value falls back to the default instead of throwing; this also
        /// holds for the boolean and float readers below.
        /// </summary>
        private int GetElementValueAsInt(XmlAttribute attrib, int defaultValue)
        {
            try
            {
                if (attrib != null)
                {
                    return Convert.ToInt32(attrib.Value);
                }
            }
            catch (Exception ex)
            { }
            return defaultValue;
        }
        private bool GetElementValueAsBoolean(XmlAttribute attrib, bool defaultValue)
        {
            try
            {
                if (attrib != null)
                {
                    return Convert.ToBoolean(attrib.Value);
                }
            }
            catch (Exception ex)
            { }
            return defaultValue;
        }
        private float GetElementValueAsFloat(XmlAttribute attrib, float defaultValue)
        {
            try
            {
                if (attrib != null)
                {
                    // Parsing uses the current culture, so the decimal separator depends on the
                    // server's locale.
                    return Convert.ToSingle(attrib.Value);
                }
            }
            catch 
            { }
            return defaultValue;
        }
        private string GetElementValue(XmlAttribute attrib, string defaultValue)
        {
            if (attrib != null)
            {
                return attrib.Value;
            }
            return defaultValue;
        }
        #endregion
        /// <summary>
        /// Gets the defined style based on a specified id.
        /// </summary>
        /// <param name="id">The id, or name of the style as defined in the configuration file.</param>
        /// <returns>The Style that matches that id, or null if that style doesn't exist.</returns>
        public TextStyle GetTextStyle(string id)
        {
            return null;
        }

        /// <summary>
        /// Gets the defined pen based on a specified id.
        /// </summary>
        /// <param name="id">The id, or name of the pen as defined in the configuration file.</param>
        /// <returns>The Pen that matches that id, or null if that pen doesn't exist.</returns>
        public PenStyle GetPenStyle(string id)
        {
            return null;
        }

        /// <summary>
        /// Gets a template based on a specified name. 
        /// </summary>
        /// <param name="id">The name of the template to find. (as defined in the configuration file)</param>
        /// <returns>The template that matches that id, or <c>null</c> if that template doesn't exist</returns>
        public ImageTemplate GetTemplate(string id)
        {
            // A null id returns null instead of making the dictionary throw.
            ImageTemplate ret = null;
            if(id!=null)
                templates.TryGetValue(id, out ret);
            return ret;
        }

        /// <summary>
        /// Returns a new list each time, but the templates in it are the live, shared objects.
        /// </summary>
        public List<ImageTemplate> GetTemplates()
        {
            return new List<ImageTemplate>(templates.Values);
        }

        /// <summary>
        /// Forces a full reload on the next Instance read.
        /// </summary>
        public static void ResetTemplates()
        {
            _instance = null;
        }

        /// <summary>
        /// Gets the template with the id 'defaultTemplate'.  This is often used as a default, if no template name
        /// is specified.
        /// </summary>
        /// <returns></returns>
        public ImageTemplate GetDefaultTemplate()
        {
            return GetTemplate("defaultTemplate");
        }
        public static ImageTemplateManager Instance
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            get
            {
                // The config is rebuilt whenever more than 10 seconds have passed since the last
                // load, so template objects fetched earlier may go stale.
                TimeSpan ts = DateTime.Now.Subtract(lastConfigLoadTime);
                // Requests wait here one at a time, so only the first after the interval rebuilds.
                if (_instance == null || ts.TotalSeconds > 10)
                {
                    string configFile = ImageTemplateConfiguration.Instance.ConfigFilePath;

                    //if the config file is specified in a relavtive Path, then we map it.
                    if (configFile.StartsWith("~"))
                    {
                        // Needs a current HTTP request, since HttpContext.Current is null outside
                        // one.
                        configFile = HttpContext.Current.Server.MapPath(configFile);
                    }

                    _instance = new ImageTemplateManager(configFile);
                    //This should cleanup any cached directories that were created 
                    CachedFileManager.Instance.PurgeDirectory();

                    // The time is recorded only after a successful build, so a failing config is
                    // retried on every call.
                    lastConfigLoadTime = DateTime.Now;
                }


                return _instance;
            }
        }

        /// <summary>
        /// Sets the value of a property according to the correct type.. (translates the type into something
        /// useful for the object being serialized/deserialized
        /// </summary>
        /// <param name="propertyValue"></param>
        /// <param name="prop"></param>
        /// <param name="config"></param>
        public static void setConvertedValue(string propertyValue, PropertyInfo prop, ElementConfig config)
        {
            if (prop != null && prop.CanWrite)
            {
                object val = null;

                // IsAssignableFrom also matches properties declared as object.
                if (prop.PropertyType.IsAssignableFrom(typeof(FontFamily)))
                {

                    //look for a font that has the same value as our defined string.
                    foreach (FontFamily temp in FontFamily.Families)
                    {
                        // Font names are compared without regard to case.
                        if (String.Compare(temp.Name, propertyValue, true) == 0)
                        {
                            val = temp;
                            break;
                        }
                    }
                    if (val == null)
                    {
                        log.Warn("The font '" + propertyValue + "' does not exist.  You need to install it to the windows font directory (usually c:\\windows\\fonts\\ if you want to use it.  Using a default font");
                        val = FontFamily.GenericSansSerif;
                    }
                }
                else if (prop.PropertyType.IsEnum)
                {
                    // Enum names are case sensitive here, and an unknown name throws.
                    val = Enum.Parse(prop.PropertyType, propertyValue);
                }
                else if (prop.PropertyType.IsAssignableFrom(typeof(Range<float>)))
                {
                    // An empty value leaves val null, so the property is set to null.
                    if (!string.IsNullOrEmpty(propertyValue))
                    {
                        // "a,b" gives the range a to b, "a," gives a to a, and "a" gives a to a.
                        // Anything after a second comma is ignored.
                        string[] parts = propertyValue.Split(',');
                        if (parts.Length > 1)
                        {
                            string start = parts[0];
                            string end = parts[1];
                            if (string.IsNullOrEmpty(end))
                            {
                                end = start;
                            }
                            val = new Range<float>(Convert.ToSingle(start), Convert.ToSingle(end));
                        }
                        else
                        {
                            val = new Range<float>(Convert.ToSingle(propertyValue), Convert.ToSingle(propertyValue));
                        }
                    }
                }
                else if(prop.PropertyType.IsAssignableFrom(typeof(Color)))
                {
                    ColorConverter conv=new ColorConverter();

                    val=conv.ConvertFromString(propertyValue);
                }
                else
                {
                    val = Convert.ChangeType(propertyValue, prop.PropertyType);
                }

                // A null val on a value type property sets it to the type's default.
                prop.SetValue(config, val, null);
            }
        }
    }
}

using System;

namespace ImageTemplateNet
{
    /// <summary>
    /// Maps an element type id to its element class and config class, which are created through
    /// reflection.
    /// </summary>
    public struct ElementType
    {
        /// <summary>
        /// The special 'Config' class that extends ElementConfig
        /// </summary>
        public Type Config;
        /// <summary>
        /// The special 'Element' class that extends TemplateElement;
        /// </summary>
        public Type Element;
    }
}

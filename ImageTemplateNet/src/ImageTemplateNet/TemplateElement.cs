/*
 * Base for drawable elements. Subclasses must draw into a DrawContext, and bounds default to the
 * configured element bounds.
 */
using System.Drawing;

namespace ImageTemplateNet
{
    public abstract class TemplateElement
    {
        public abstract void Draw(DrawContext context);

        public virtual Rectangle GetBounds(DrawContext context)
        {
            return context.ElementConfig.Bounds;
        }
    }
}

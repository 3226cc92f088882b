/*
 * Draws a configured text string onto the context's graphics with anti-aliasing, and measures it
 * to report its bounds. When either the width or the height setting is empty, the text is measured
 * to size its rectangle; otherwise the configured float bounds are used. With AutoFit, a font
 * fitted to that rectangle replaces the configured one. Draw and GetBounds share GetStringSize,
 * which wraps the text at the configured width when a width is set.
 */
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;

namespace ImageTemplateNet
{
    public class TextTemplateElement : TemplateElement
    {
        public override void Draw(DrawContext context)
        {
            TextElementConfig textConfig = (TextElementConfig)context.ElementConfig;

            Graphics g = context.Graphics;
            Font font = textConfig.Font;
            StringFormat stringFormat = textConfig.GetStringFormat();
            // The format and brush are created on each call and disposed after drawing.
            Brush textColorBrush = new SolidBrush(textConfig.ForeColor);

            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.TextRenderingHint = TextRenderingHint.AntiAlias;


            RectangleF stringBounds;
            if (textConfig.WidthSetting.IsEmpty || textConfig.HeightSetting.IsEmpty)
            {
                SizeF stringSize = this.GetStringSize(g, textConfig);
                stringBounds = new RectangleF(textConfig.X, textConfig.Y,
                    stringSize.Width, stringSize.Height);

            }
            else
            {
                stringBounds = textConfig.FBounds;
            }

            if (textConfig.AutoFit)
            {
                Font unfitted = font;
                font = Lantadex.Drawing.FontUtility.GetClosestFit(g, font, textConfig.Text, stringBounds.Size, textConfig.MinimumFontSize);
                // The configured font is disposed only when fitting returned a different object,
                // so the one font left is disposed once after drawing.
                if (font != unfitted) unfitted.Dispose();
            }
            g.DrawString(textConfig.Text, font, textColorBrush, stringBounds, stringFormat);
            font.Dispose();
            stringFormat.Dispose();
            textColorBrush.Dispose();
        }

        public override Rectangle GetBounds(DrawContext context)
        {
            TextElementConfig textConfig = (TextElementConfig)context.ElementConfig;

            Graphics g = context.Graphics;

            SizeF stringSize = this.GetStringSize(g, textConfig);

            // Sizes are truncated to integers, so a measured 40.7 by 12.3 reports 40 by 12.
            return new Rectangle(textConfig.X, textConfig.Y,
                (int)stringSize.Width, (int)stringSize.Height);
        }

        private SizeF GetStringSize(Graphics g, TextElementConfig textConfig)
        {
            Font font = textConfig.Font;

            SizeF stringSize;
            // With a width set, MeasureString wraps at Size.Width, so long text grows in height
            // rather than width.
            if (!textConfig.WidthSetting.IsEmpty)
            {
                stringSize = g.MeasureString(textConfig.Text, font, textConfig.Size.Width);
            }
            else
            {
                stringSize = g.MeasureString(textConfig.Text, font);
            }
            font.Dispose();

            return stringSize;
        }
    }
}

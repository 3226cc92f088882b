namespace Lantadex.Drawing
{
    using System.Drawing;

    public class FontUtility
    {
        public static RectangleF GetClosestBoundsFit(Graphics g, Font font, string text, SizeF size, RectangleF currentBounds)
        {
            RectangleF rect = new RectangleF(currentBounds.Location, currentBounds.Size);
            SizeF strSize = g.MeasureString(text, font);
            if (strSize.Width > rect.Width)
            {
                rect.Width = strSize.Width * 1.05f;
            }
            return rect;
        }

        public static Font GetClosestFit(Graphics g, Font font, string text, SizeF size, float minimumPointSize)
        {
            // Fonts made here replace each other; the caller's own font is left for it to dispose.
            Font original = font;
            while (true)
            {
                SizeF newSize = g.MeasureString(text, font, (int)size.Width);
                // if the string is bigger than the bounds then decrease the size of the string
                if (newSize.Width > size.Width || 
                    newSize.Height > size.Height)
                {
                    float newFontSize = font.Size - 0.5f;
                    if (font != original) font.Dispose();
                    //if the font is too small then stop trying and use the smallest one
                    if (newFontSize < minimumPointSize)
                    {
                        
                        font = new Font(original.Name, minimumPointSize, original.Style, original.Unit);
                        break;// hit our minimum limit, set the string and stop
                    }
                    font = new Font(original.Name, newFontSize, original.Style, original.Unit);
                }
                else
                {
                    break;
                }
            }
            return font;
        }
    }
}

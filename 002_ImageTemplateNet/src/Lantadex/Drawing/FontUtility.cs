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
                rect.Width = strSize.Width + strSize.Width * 1.05f;
            }
            return rect;
        }

        public static Font GetClosestFit(Graphics g, Font font, string text, SizeF size, float minimumPointSize)
        {
            while (true)
            {
                SizeF newSize = g.MeasureString(text, font, (int)size.Width);
                // if the string is bigger than the bounds then decrease the size of the string
                if (newSize.Width > size.Width || 
                    newSize.Height > size.Height)
                {
                    float newFontSize = font.Size - 0.5f;
                    //if the font is too small then stop trying and use the smallest one
                    if (newFontSize < minimumPointSize)
                    {
                        
                        font = new Font(font.Name, minimumPointSize, font.Style, font.Unit);
                        break;// hit our minimum limit, set the string and stop
                    }
                    font = new Font(font.Name, newFontSize, font.Style, font.Unit);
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

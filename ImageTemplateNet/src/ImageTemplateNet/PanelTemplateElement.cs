/*
 * Draws a panel element by first rendering its child elements into an off-screen bitmap the size
 * of the element's bounds. It then turns that bitmap by a fixed or random angle, optionally backs
 * it with a drop shadow, and paints the result onto the parent's graphics, with an optional border
 * on top. Each child gets its own DrawContext built on the panel bitmap's Graphics. Rotation goes
 * through ImageUtility.RotateImage, whose new bitmap is disposed after painting, as are the
 * off-screen images.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using ImageManipulation;

namespace ImageTemplateNet
{
    public class PanelTemplateElement : TemplateElement
    {
        public PanelTemplateElement()
        {
        }

        public override void Draw(DrawContext context)
        {
            PanelElementConfig panelConfig = (PanelElementConfig)context.ElementConfig;

            Rectangle localBounds = context.GetBounds();
            // The canvas takes the size of the context bounds. A zero width or height makes the
            // Bitmap constructor throw.
            Bitmap panelImage = new Bitmap(localBounds.Width, localBounds.Height);
            Graphics panelGraphics = context.Graphics;

            using (Graphics g = Graphics.FromImage(panelImage))
            {
                foreach (TemplateElementHolder childElement in context.ElementChildren)
                {
                    DrawContext childContext = new DrawContext(g, context.Template, panelConfig,
                        childElement.Config, childElement.ChildElements, context.ImageSize);
                    childElement.Element.Draw(childContext);
                }
            }

            float angle = 0;
            if(panelConfig.Angle != null)
            {
                if(panelConfig.Angle.Start != panelConfig.Angle.End)
                {
                    //random
                    Random r = new Random(DateTime.Now.Millisecond);
                    // With Start 10 and End 30, the angle is 10 plus a random fraction of 20, so
                    // it falls between 10 and 30. The seed is the current millisecond, so panels
                    // drawn within the same millisecond get the same value.
                    angle =(float)(panelConfig.Angle.Start + (r.NextDouble() * (panelConfig.Angle.End - panelConfig.Angle.Start)));
                    if (panelConfig.RandomAngleDirection == RandomAngleDirection.Both)
                    {
                        //apply a 50/50 chance to flip the angle direction
                        if (r.Next(100) > 50)
                        {
                            angle = angle * -1;
                        }
                    }
                }
                else
                {
                    //static
                    angle = panelConfig.Angle.Start;
                }
            }

            if (panelConfig.DropShadowX != 0 || panelConfig.DropShadowY != 0)
            {
                // Positive shadow offsets move the shadow rectangle. Negative ones move the panel
                // image instead, through panelLeft and panelTop below, so the shadow shows up or
                // to the left.
                int dropOffsetX;
                if (panelConfig.DropShadowX > 0) dropOffsetX = panelConfig.DropShadowX;
                else dropOffsetX = 0;

                int dropOffsetY;
                if (panelConfig.DropShadowY > 0) dropOffsetY = panelConfig.DropShadowY;
                else dropOffsetY = 0;


                Rectangle dropRect = new Rectangle(new Point(dropOffsetX, dropOffsetY), context.ElementConfig.Size);

                Image dropImg = new Bitmap(dropRect.Width, dropRect.Height);
                Graphics dropImgGraph = Graphics.FromImage(dropImg);

                using (Brush dropBrush = new SolidBrush(panelConfig.DropShadowColor))
                {
                    dropImgGraph.FillRectangle(dropBrush, dropRect);
                }

                // The panel is shrunk by the shadow size on each axis, and its height grows by
                // DropShadowBottomPadding. For example, a 200x100 size with a 5,5 shadow and no
                // padding draws the panel at 195x95.
                int panelWidth = dropRect.Width - Math.Abs(panelConfig.DropShadowX);
                int panelHeight = dropRect.Height - Math.Abs(panelConfig.DropShadowY) + panelConfig.DropShadowBottomPadding;

                int panelLeft;
                if (panelConfig.DropShadowX < 0) panelLeft = Math.Abs(panelConfig.DropShadowX);
                else panelLeft = 0;

                int panelTop;
                if (panelConfig.DropShadowY < 0) panelTop = Math.Abs(panelConfig.DropShadowY);
                else panelTop = 0;

                dropImgGraph.DrawImage(panelImage, new Rectangle(panelLeft, panelTop, panelWidth, panelHeight));
                dropImgGraph.Dispose();

                Image rotatedImage = ImageUtility.RotateImage(dropImg, panelConfig.BackgroundColor, angle);

                panelLeft += context.ElementConfig.X;
                panelTop += context.ElementConfig.Y;
                // The shadowed image is stretched into the configured bounds, while the plain path
                // below draws at X,Y at the image's own size.
                panelGraphics.DrawImage(rotatedImage, panelConfig.Bounds);
                rotatedImage.Dispose();
                dropImg.Dispose();

            }
            else
            {
                Image rotatedImage = ImageUtility.RotateImage(panelImage, panelConfig.BackgroundColor, angle);
                panelGraphics.DrawImage(rotatedImage, panelConfig.X, panelConfig.Y);
                rotatedImage.Dispose();
            }
            panelImage.Dispose();

            // The border is drawn last, so it lies over the image along the configured bounds, not
            // along the rotated outline.
            if (panelConfig.BorderWidth > 0)
            {
                using (Pen borderPen = new Pen(panelConfig.BorderColor, 
                    panelConfig.BorderWidth))
                {
                    panelGraphics.DrawRectangle(borderPen, panelConfig.Bounds);
                }
            }
        }

        

    }
}

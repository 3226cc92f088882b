/*
 * Rotates a bitmap by an angle in degrees with Paint.NET's rotate/zoom effect and paints the
 * result onto a solid background color. RotateImage returns a plain copy for a zero angle.
 * Otherwise it sizes the output from GetRotatedPoints, which rotates the image rectangle with a
 * matrix to find the bounding box and takes offsets from three rotated corner points. All rotation
 * work is serialized on one static lock, and each call returns a new bitmap owned by the caller.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

public class ImageUtility
{
    /// <summary>
    /// Shared by every call to RotateImage, so only one rotation runs at a time across threads.
    /// </summary>
    static object SyncLock = new object();

    /// <summary>
    /// The constructor is protected, and the class exposes only static members.
    /// </summary>
    protected ImageUtility()
    {
    }

    public static Bitmap RotateImage(Image image, Color backgroundColor, float angle)
    {
        // A zero angle skips the effect and returns a copy, which can be disposed separately from
        // the input.
        if (angle == 0)
            return new Bitmap(image);

        lock (SyncLock)
        {
            // The cast requires the input to be a Bitmap; any other Image type throws here.
            PaintDotNet.Surface s = PaintDotNet.Surface.CopyFromBitmap((Bitmap)image);

            RectangleF pointRectf = GetRotatedPoints(angle, image.Width, image.Height);
            Size rotatedImageSize = pointRectf.Size.ToSize();

            // The width is the rotated box width plus the truncated X offset from
            // GetRotatedPoints, and the height stays the box height. For example, a 100-wide box
            // with an offset of 20.6 gives a surface 120 wide.
            Size surfaceSize = new Size(
                rotatedImageSize.Width + Math.Abs((int)pointRectf.Left),
                rotatedImageSize.Height);

            PaintDotNet.Surface surface = new PaintDotNet.Surface(surfaceSize);

            PaintDotNet.Effects.RotateZoomEffect effect =
                new PaintDotNet.Effects.RotateZoomEffect();
            double tilt = 0.0;
            PaintDotNet.Effects.RotateZoomEffectConfigToken token =
                new PaintDotNet.Effects.RotateZoomEffectConfigToken(
                    true, 1.0f, 1.0f, angle, 1.0f, new PointF(75, 75), false, true);

            // Both the width growth and the vertical offset are divided by 100 before being set.
            token.Offset = new PointF((rotatedImageSize.Width - image.Width) / 100.0f, pointRectf.Y / 100.0f);
            token.PreRotateZ = angle;
            token.PostRotateZ = (float)(-angle - angle * Math.PI / 180);
            token.Tilt = (float)Math.Asin(tilt / 90);
            token.SourceAsBackground = false;
            token.Tile = false;
            token.Zoom = (float)Math.Pow(2.0, 0.0);

            PaintDotNet.RenderArgs src = new PaintDotNet.RenderArgs(s);
            PaintDotNet.RenderArgs dst = new PaintDotNet.RenderArgs(surface);

            effect.Render(token, dst, src, new Rectangle[] { new Rectangle(0, 0, surfaceSize.Width, surfaceSize.Height) });

            // The aliased bitmap is drawn over a background cleared to backgroundColor, so
            // transparent areas show that color in the returned bitmap.
            using (Bitmap aliasedBmp = surface.CreateAliasedBitmap())
            {
                Bitmap outputBitmap = new Bitmap(surfaceSize.Width, surfaceSize.Height);
                Graphics g = Graphics.FromImage(outputBitmap);
                g.Clear(backgroundColor);

                g.DrawImage(aliasedBmp, 0, 0);
                g.Dispose();

                return outputBitmap;
            }
        }
    }

    /// <summary>
    /// Gets the new width and height of the image disregarding the original image size
    /// </summary>
    private static RectangleF GetRotatedPoints(float angle, int imageWidth, int imageHeight)
    {
        PointF[] points = new PointF[3];

        //Set up to rotate a sample point...
        double theta = angle * Math.PI / 180; //pi
        double sinTheta = Math.Sin(theta);
        double cosTheta = Math.Cos(theta);
        // Integer division: an odd width such as 101 gives a half of 50, not 50.5.
        double halfImageWidth = imageWidth / 2;
        double halfImageHeight = imageHeight / 2;

        double cosThetaHalfW = cosTheta * halfImageWidth;
        double cosThetaHalfH = cosTheta * halfImageHeight;
        double sinThetaHalfW = sinTheta * halfImageWidth;
        double sinThetaHalfH = sinTheta * halfImageHeight;

        //Make an array of the points to rotate
        points[0] = new PointF((float)(halfImageWidth - cosThetaHalfW + sinThetaHalfH), (float)(halfImageHeight - cosThetaHalfH - sinThetaHalfW));
        points[1] = new PointF((float)(halfImageWidth + cosThetaHalfW + sinThetaHalfH), (float)(halfImageHeight - cosThetaHalfH + sinThetaHalfW));
        points[2] = new PointF((float)(halfImageWidth - cosThetaHalfW - sinThetaHalfH), (float)(halfImageHeight + cosThetaHalfH - sinThetaHalfW));

        //Get the new image size to resize to...
        //Add all points to a GraphicsPath
        GraphicsPath path = new GraphicsPath();
        path.AddRectangle(new Rectangle(0, 0, imageWidth, imageHeight));
        //Rotate the matrix
        Matrix m = new Matrix();
        // Rotation is about the origin; only the width and height of the bounds are used.
        m.Rotate(angle);
        // Only the width and height of the transformed bounds are used. For a 100x50 image at 90
        // degrees they are 50 and 100.
        path.Transform(m);

        //Get the bounds of the new image
        RectangleF bounds = path.GetBounds();
        path.Dispose();
        m.Dispose();

        //Find the smallest, largest x,y co-ords of the sample of corners.
        float posX = 0;
        // posX starts at 0, so it changes only when a point lies left of zero; posY starts at
        // MaxValue, so it ends as the smallest Y.
        float posY = float.MaxValue;
        foreach (PointF p in points)
        {
            if (p.X < posX)
                posX = p.X;
            if (p.Y < posY)
                posY = p.Y;
        }

        //Make the co-ords >= 0
        posX = Math.Abs(posX);
        // posY is negated, so a smallest Y of -15 becomes 15 and a smallest Y of 5 becomes -5.
        posY = -1 * posY;

        for (int n = 0; n < points.Length; n++)
        {
            points[n].X += posX;
            points[n].Y += posY;
        }

        // X and Y carry the offsets, and Width and Height carry the rotated size.
        return new RectangleF(posX, posY, bounds.Width, bounds.Height);
    }

}

// Stand-in for the Paint.NET surface and rotate/zoom effect that ImageUtility.RotateImage calls:
// only the members it calls, drawing the source turned by the token's angle (and zoom) about the
// destination's centre with System.Drawing. The other settings of the token are kept but not used.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace PaintDotNet
{
    public class Surface
    {
        private readonly Bitmap m_Bitmap;

        public Surface(Size size)
        {
            m_Bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
        }

        public static Surface CopyFromBitmap(Bitmap source)
        {
            Surface surface = new Surface(source.Size);
            using (Graphics g = Graphics.FromImage(surface.m_Bitmap))
            {
                g.DrawImage(source, new Rectangle(Point.Empty, source.Size));
            }
            return surface;
        }

        public Bitmap Bitmap
        {
            get { return m_Bitmap; }
        }

        /// <summary>
        /// A copy of the surface's pixels, which the caller disposes.
        /// </summary>
        public Bitmap CreateAliasedBitmap()
        {
            return new Bitmap(m_Bitmap);
        }
    }

    public class RenderArgs
    {
        private readonly Surface m_Surface;

        public RenderArgs(Surface surface)
        {
            m_Surface = surface;
        }

        public Surface Surface
        {
            get { return m_Surface; }
        }
    }
}

namespace PaintDotNet.Effects
{
    public class RotateZoomEffectConfigToken
    {
        public RotateZoomEffectConfigToken(bool highQuality, float zoom, float tilt, float preRotateZ,
            float postRotateZ, PointF offset, bool sourceAsBackground, bool tile)
        {
            HighQuality = highQuality;
            Zoom = zoom;
            Tilt = tilt;
            PreRotateZ = preRotateZ;
            PostRotateZ = postRotateZ;
            Offset = offset;
            SourceAsBackground = sourceAsBackground;
            Tile = tile;
        }

        public bool HighQuality { get; set; }
        /// <summary>The angle the source is turned by, in degrees.</summary>
        public float PreRotateZ { get; set; }
        public float PostRotateZ { get; set; }
        public float Tilt { get; set; }
        public float Zoom { get; set; }
        public PointF Offset { get; set; }
        public bool SourceAsBackground { get; set; }
        public bool Tile { get; set; }
    }

    public class RotateZoomEffect
    {
        public void Render(RotateZoomEffectConfigToken token, RenderArgs dstArgs, RenderArgs srcArgs, Rectangle[] rois)
        {
            Bitmap src = srcArgs.Surface.Bitmap;
            Bitmap dst = dstArgs.Surface.Bitmap;
            using (Graphics g = Graphics.FromImage(dst))
            {
                g.InterpolationMode = token.HighQuality ? InterpolationMode.HighQualityBicubic : InterpolationMode.Bilinear;
                foreach (Rectangle roi in rois)
                {
                    g.SetClip(roi);
                    g.ResetTransform();
                    g.TranslateTransform(dst.Width / 2f, dst.Height / 2f);
                    g.RotateTransform(token.PreRotateZ);
                    g.ScaleTransform(token.Zoom, token.Zoom);
                    g.DrawImage(src, -src.Width / 2f, -src.Height / 2f, src.Width, src.Height);
                }
            }
        }
    }
}

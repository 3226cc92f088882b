/*
 * Draws an image file into an element's bounds. The file path comes from rendering the configured
 * ImageUrl as a StringTemplate, with the config, the template, the default image directory and any
 * parameters as param1, param2 and so on; a leading ~ is mapped to a server path. A path
 * containing "..", a colon or a root must lie under the template's base directory or the image
 * directory, and a missing file falls back to DefaultImageUrl. The bitmap is optionally shrunk to
 * fit, placed by ContentAlignment, drawn according to SizeMode, and disposed in a finally block.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Antlr.StringTemplate;
using System.Configuration;
using System.Web;
using System.Windows.Forms;

namespace ImageTemplateNet
{
    public class ImageTemplateElement : TemplateElement
    {
        public ImageTemplateElement()
        {
        }

        public override void Draw(DrawContext context)
        {
            // The cast means this element must be paired with an ImageElementConfig; any other
            // config type throws InvalidCastException here.
            ImageElementConfig imageConfig = (ImageElementConfig)context.ElementConfig;

            string imageUrl;

            StringTemplate st = new StringTemplate(imageConfig.ImageUrl);
            // Starts from the DefaultImageDir app setting, which may be null, and is replaced by
            // the element's BaseImageDir when one is set.
            string defaultImageDir = ConfigurationManager.AppSettings["DefaultImageDir"];
            if (imageConfig.BaseImageDir != null)
            {
                defaultImageDir = GetFullPath(imageConfig.BaseImageDir);
                // A DirectoryInfo is created again only when the path differs, comparing FullName
                // with the mapped value.
                if (context.Template.ImageDirectory == null ||
                    context.Template.ImageDirectory.FullName != defaultImageDir)
                {
                    context.Template.ImageDirectory = new DirectoryInfo(defaultImageDir);
                }
            }
            else
            {
                // Without a BaseImageDir, the template's base directory becomes the image
                // directory, but only if none is set yet; a value set by an earlier call on the
                // same template is kept.
                if (context.Template.ImageDirectory == null)
                {
                    context.Template.ImageDirectory = context.Template.BaseDirectory;
                }
            }

            st.SetAttribute("config", imageConfig);
            st.SetAttribute("template", context.Template);
            st.SetAttribute("DefaultImageDir", defaultImageDir);

            if (imageConfig.Parameters != null)
            {
                for (int n = 0; n < imageConfig.Parameters.Length; n++)
                {
                    // Parameters are exposed one-based: Parameters[0] becomes param1 and
                    // Parameters[2] becomes param3.
                    st.SetAttribute("param" + (n + 1), imageConfig.Parameters[n]);
                }
            }

            imageUrl = st.ToString();
            // Only a leading ~ triggers mapping, and mapping needs a current HttpContext. Other
            // results are used as ordinary relative or absolute file paths.
            if (imageUrl.StartsWith("~"))
            {
                imageUrl = HttpContext.Current.Server.MapPath(imageUrl);
            }
            FileInfo imageFileInfo = new FileInfo(imageUrl);

            // The containment test runs only for URLs with "..", a colon or a rooted path. A plain
            // relative name such as logo.png skips it and resolves against the process's current
            // directory.
            if (imageUrl.Contains("..") || imageUrl.Contains(":") || Path.IsPathRooted(imageUrl))
            {
                //prevent access to parent directories / network shares
                if (!IsWithinDirectory(imageFileInfo.FullName, context.Template.BaseDirectory.FullName)
                    && (defaultImageDir == null || !IsWithinDirectory(imageFileInfo.FullName, defaultImageDir)))
                {
                    // Reached when the file is outside both allowed roots. For example,
                    // C:\site\img\a.png passes for base C:\site, but C:\sitex\a.png does not,
                    // because a separator must follow the root.
                    throw new ApplicationException("Security Violation.  The Image URL cannot access parent paths.");
                }
            }

            // The fallback is used only when DefaultImageUrl is set and the primary file does not
            // exist. If the resulting file is also missing, nothing is drawn.
            if (imageConfig.DefaultImageUrl != null && !imageFileInfo.Exists)
            {
                string defaultUrl;
                if (imageConfig.DefaultImageUrl.StartsWith("~"))
                {
                    defaultUrl = HttpContext.Current.Server.MapPath(imageConfig.DefaultImageUrl);
                }
                else
                {
                    defaultUrl = imageConfig.DefaultImageUrl;
                }

                imageFileInfo = new FileInfo(defaultUrl);
            }

            // caption_height stays 0 in this method, so it does not change the vertical placement
            // below.
            int caption_height = 0;

            if (imageFileInfo.Exists)
            {
                Bitmap img = null;

                try
                {
                    // Whichever bitmap img holds when the try block ends is the one disposed in
                    // finally.
                    img = new Bitmap(imageFileInfo.FullName);

                    Rectangle drawRect = context.GetBounds();

                    Rectangle workRect = drawRect;

                    // AutoSize only shrinks. An image that already fits keeps its size, and one
                    // larger on either axis is scaled to fit with its aspect ratio kept.
                    if (imageConfig.SizeMode == PictureBoxSizeMode.AutoSize)
                    {
                        if (img.Width > drawRect.Width || img.Height > drawRect.Height)
                        {
                            // The full-size bitmap is disposed here; the resized one in finally.
                            Bitmap original = img;
                            img = this.Resize(img, drawRect.Size);
                            original.Dispose();
                        }
                    }

                    // Each alignment sets the rectangle to the image's own size and offsets it by
                    // the clamped spare space: the whole of it for Right or Bottom, half for
                    // Center or Middle. For example, bounds of 200x100 with a 50x40 image and
                    // MiddleCenter give offsets of 75 and 30. An image larger than the bounds gets
                    // an offset of 0.
                    if (imageConfig.ContentAlignment == System.Drawing.ContentAlignment.BottomCenter)
                    {
                        workRect = new Rectangle(
                            workRect.X + (ClampAtZero(workRect.Width - img.Width)) / 2,
                            workRect.Y + ClampAtZero(workRect.Height - img.Height - caption_height),
                            img.Width,
                            img.Height);
                    }
                    else if (imageConfig.ContentAlignment == System.Drawing.ContentAlignment.BottomLeft)
                    {
                        workRect = new Rectangle(
                            workRect.X,
                            workRect.Y + ClampAtZero(workRect.Height - img.Height - caption_height),
                            img.Width,
                            img.Height);
                    }
                    else if (imageConfig.ContentAlignment == System.Drawing.ContentAlignment.BottomRight)
                    {
                        workRect = new Rectangle(
                            workRect.X + ClampAtZero(workRect.Width - img.Width),
                            workRect.Y + ClampAtZero(workRect.Height - img.Height - caption_height),
                            img.Width,
                            img.Height);
                    }
                    else if (imageConfig.ContentAlignment == System.Drawing.ContentAlignment.MiddleCenter)
                    {
                        workRect = new Rectangle(
                            workRect.X + ClampAtZero(workRect.Width - img.Width) / 2,
                            workRect.Y + ClampAtZero(workRect.Height - img.Height - caption_height) / 2,
                            img.Width,
                            img.Height);
                    }
                    else if (imageConfig.ContentAlignment == System.Drawing.ContentAlignment.MiddleLeft)
                    {
                        workRect = new Rectangle(
                            workRect.X,
                            workRect.Y + ClampAtZero(workRect.Height - img.Height - caption_height) / 2,
                            img.Width,
                            img.Height);
                    }
                    else if (imageConfig.ContentAlignment == System.Drawing.ContentAlignment.MiddleRight)
                    {
                        workRect = new Rectangle(
                            workRect.X + ClampAtZero(workRect.Width - img.Width),
                            workRect.Y + ClampAtZero(workRect.Height - img.Height - caption_height) / 2,
                            img.Width,
                            img.Height);
                    }
                    else if (imageConfig.ContentAlignment == System.Drawing.ContentAlignment.TopCenter)
                    {
                        workRect = new Rectangle(
                            workRect.X + ClampAtZero(workRect.Width - img.Width) / 2,
                            workRect.Y,
                            img.Width,
                            img.Height);
                    }
                    else if (imageConfig.ContentAlignment == System.Drawing.ContentAlignment.TopLeft)
                    {
                        workRect = new Rectangle(
                            workRect.X,
                            workRect.Y,
                            img.Width,
                            img.Height);
                    }
                    else if (imageConfig.ContentAlignment == System.Drawing.ContentAlignment.TopRight)
                    {
                        workRect = new Rectangle(
                            workRect.X + ClampAtZero(workRect.Width - img.Width),
                            workRect.Y,
                            img.Width,
                            img.Height);
                    }

                    Graphics g = context.Graphics;

                    // StretchImage and AutoSize scale the image into workRect. Normal and every
                    // other mode draw it unscaled at workRect's location.
                    if (imageConfig.SizeMode == PictureBoxSizeMode.StretchImage)
                    {
                        g.DrawImage(img, workRect);

                    }
                    else if (imageConfig.SizeMode == PictureBoxSizeMode.Normal)
                    {
                        g.DrawImageUnscaled(img, workRect);
                    }
                    else if (imageConfig.SizeMode == PictureBoxSizeMode.AutoSize)
                    {
                        g.DrawImage(img, workRect);
                    }
                    else
                    {
                        g.DrawImageUnscaled(img, workRect);
                    }
                }
                finally
                {
                    if (img != null)
                    {
                        img.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Maps a leading ~ to a server path through the current HttpContext; any other path is
        /// returned unchanged.
        /// </summary>
        private string GetFullPath(string imageUrl)
        {
            if (imageUrl.StartsWith("~"))
            {
                return HttpContext.Current.Server.MapPath(imageUrl);
            }
            else
            {
                return imageUrl;
            }
        }

        /// <summary>
        /// Turns directory into a full path without trailing separators, treating an empty string
        /// as the current directory, then compares case-insensitively. A match needs equality or
        /// the root followed by a separator, so /data/img matches /data/img/a.png but not
        /// /data/images/a.png. Callers pass a FileInfo.FullName as fullPath.
        /// </summary>
        private static bool IsWithinDirectory(string fullPath, string directory)
        {
            string root = Path.GetFullPath(directory.Length == 0 ? "." : directory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return fullPath.Equals(root, StringComparison.OrdinalIgnoreCase)
                || fullPath.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Keeps alignment offsets non-negative, so an oversized image starts at the bounds' edge.
        /// </summary>
        private int ClampAtZero(int input)
        {
            return input > 0 ? input : 0;
        }

        /// <summary>
        /// Returns a new bitmap scaled to fit targetSize. The original stays undisposed, so the
        /// caller disposes it.
        /// </summary>
        private Bitmap Resize(Bitmap image, Size targetSize)
        {
            Size size = this.ScaleToFit(
                image.Size,
                targetSize.Width,
                targetSize.Height);


            return new Bitmap(image, size);
        }

        /// <summary>
        /// Scales by the smaller of the ratios target/source, so the result fits both limits with
        /// its aspect ratio kept. For example, 400x200 into 100x100 gives a width ratio of 0.25 and
        /// a height ratio of 0.5, so the scale is 0.25 and the size is 100x50.
        /// </summary>
        private Size ScaleToFit(Size sourceImgSize, int targetImgWidth, int targetImgHeight)
        {
            Size size = sourceImgSize;
            int x = sourceImgSize.Width;
            int y = sourceImgSize.Height;
            int left = 0;
            int top = 0;
            float scale = 0;
            float wRatio = 0;
            float hRatio = 0;

            wRatio = (float)targetImgWidth / (float)x;
            hRatio = (float)targetImgHeight / (float)y;

            if (hRatio < wRatio)
            {
                scale = hRatio;
                left = System.Convert.ToInt16((targetImgWidth - (x * scale)) / 2);
            }
            else
            {
                scale = wRatio;
                top = System.Convert.ToInt16((targetImgHeight - (y * scale)) / 2);
            }

            // Truncation turns a scaled 33.9 into 33, so the result never exceeds the target.
            int width = (int)(x * scale);
            int height = (int)(y * scale);

            size.Width = width;
            size.Height = height;

            return size;
        }
    }
}

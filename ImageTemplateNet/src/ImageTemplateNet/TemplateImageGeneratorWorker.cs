/*
 * Serves generated template images for HTTP requests. The request's raw URL is the key of an
 * ASP.NET cache entry that holds the path of a file written earlier. On a hit the file is sent as
 * it is. On a miss the named template is rendered as an animated GIF or a single image, and the
 * bytes are written to a new file in the cache folder. That file is registered with an absolute
 * expiry, and the entry's removal callback deletes it. Before drawing, each element's config is
 * cloned and overridden by query-string values prefixed with the element's Id, recursively through
 * child elements. A per-second request counter, checked against a cap, decides whether a watermark
 * is drawn.
 */
namespace ImageTemplateNet
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Reflection;
    using System.Web;
    using System.Web.Caching;
    using System.Security.Cryptography;
    using System.Text;

    using Gif.Components; //http://www.codeproject.com/tools/AnimatedGifEncoder.asp

    using log4net;

    using global::ImageManipulation;
    using Lantadex.Drawing;

    public class TemplateImageGeneratorWorker
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(TemplateImageGeneratorWorker));
        private static TemplateImageGeneratorWorker s_Instance = new TemplateImageGeneratorWorker();

        /// <summary>
        /// Set to int.MaxValue unless ImageGenerationThrottleConstants.IS_LITEEDITION_COMPILE is
        /// true, so otherwise the counter never exceeds the cap.
        /// </summary>
        private int m_MaxPerGenerationPerSecond;
        private int m_ImageGenerationCountThisSecond = 0;
        private DateTime m_LastImageGenerated = DateTime.Now;

        protected TemplateImageGeneratorWorker()
        {
                m_MaxPerGenerationPerSecond = ImageGenerationThrottleConstants.IS_LITEEDITION_COMPILE
                    ? ImageGenerationThrottleConstants.LITEEDITION_MAX_GEN_PER_SECOND : int.MaxValue;
        }

        #region Properties
        public static TemplateImageGeneratorWorker Instance
        {
            get
            {
                return s_Instance;
            }
        }
        #endregion

        #region Public Methods
        public void ProcessRequest(HttpContext context)
        {
            // The counter grows on every request, cache hits included. Past the cap it resets to 0
            // only when at least a second has passed since the previous request; otherwise the
            // watermark is drawn. With a cap of 2, a third request 0.3 s after the second gets a
            // count of 3 and is watermarked. Because the time of every request is recorded, a
            // steady stream with gaps under a second stays watermarked.
            DateTime now = DateTime.Now;
            m_ImageGenerationCountThisSecond++;
            bool addWatermark = false;
            if (m_ImageGenerationCountThisSecond > m_MaxPerGenerationPerSecond)
            {
                if (now.Subtract(m_LastImageGenerated).TotalSeconds >= 1)
                {
                    m_ImageGenerationCountThisSecond = 0;
                }
                else
                {
                    addWatermark = true;
                }
            }
            m_LastImageGenerated = now;
            
            string template = context.Request["template"];
            
            // The key is the full raw URL with its query string, so the same parameters in a
            // different order make a separate entry and a separate file.
            string cachedImageKey = context.Request.RawUrl;
            string cachedFilePath = (string)context.Cache.Get(cachedImageKey);
          
            // The cache entry can outlive its file, for example when CachedFileManager has deleted
            // it, so the file's existence is checked and a missing file leads to a fresh render.
            if (cachedFilePath != null && File.Exists(cachedFilePath))
            {
                // Cached file names end in ImageFormat.ToString(), so "x.Png" gives "image/png"
                // and "x.Jpeg" gives "image/jpeg".
                context.Response.ContentType = GetImageContentType(cachedFilePath);
                context.Response.TransmitFile(cachedFilePath);
            }
            else
            {
                ImageTemplate imageTemplate = ImageTemplateManager.Instance.GetTemplate(template);
                if (imageTemplate == null)
                {
                    // An unknown or missing template name falls back to the default template. If
                    // that is also null, the response gets no body.
                    imageTemplate = ImageTemplateManager.Instance.GetDefaultTemplate();
                }
                if (imageTemplate != null)
                {
                    string contentType = GetImageContentType(imageTemplate.ImageFormat);
                    context.Response.ContentType = contentType;

                    byte[] fileContents;
                    if (imageTemplate.IsAnimation)
                    {
                        fileContents = GetAnimatedGif(imageTemplate, addWatermark);
                    }
                    else
                    {
                        fileContents = GetBitmap(imageTemplate, contentType, addWatermark);
                    }
                    // The file is cached before the bytes are written to the response, and errors
                    // while writing or registering the file are logged inside, so the image is
                    // still sent.
                    CacheFileForLater(context, cachedImageKey, fileContents, imageTemplate.ImageFormat);
                    context.Response.OutputStream.Write(fileContents, 0, fileContents.Length);
                    context.Response.Flush();
                }
            }
        }

        /// <summary>
        /// Maps the configured virtual cache folder through the current request and creates it if
        /// needed, even when caching is turned off. Only a positive cache time writes a file, named
        /// with a new GUID plus the format name so every render gets its own file.
        /// </summary>
        private void CacheFileForLater(HttpContext context, string cacheKey, byte[] fileContents, ImageFormat imageFormat)
        {
            ImageTemplateConfiguration templateConfig = ImageTemplateConfiguration.Instance;
            int cacheTimeSeconds = templateConfig.DefaultCacheTimeSeconds;
            string mappedVirtualPath = context.Request.MapPath(templateConfig.ImageCacheDirectoryPath);
            DirectoryInfo cacheDir = new DirectoryInfo(mappedVirtualPath);
            if (!cacheDir.Exists)
            {
                cacheDir.Create();
            }
            if (cacheTimeSeconds > 0)
            {
                string fileName = Guid.NewGuid().ToString() + "." + imageFormat.ToString();
                string physicalFilePath = Path.Combine(cacheDir.FullName, fileName);
                try
                {
                    File.WriteAllBytes(physicalFilePath, fileContents);
                    if (log.IsInfoEnabled)
                    {
                        log.Info("cacheKey = " + cacheKey + ", fileName = " + physicalFilePath);
                    }
                    // The entry expires at a fixed time, now plus cacheTimeSeconds.
                    // RemovedCallback runs for any removal reason, including a later Insert with
                    // the same key, and each time deletes the file this entry points to.
                    context.Cache.Insert(cacheKey, physicalFilePath,
                                null,
                                DateTime.Now.AddSeconds(cacheTimeSeconds),
                                Cache.NoSlidingExpiration, CacheItemPriority.Normal, RemovedCallback);
                }
                catch (Exception ex)
                {
                    log.Error("Problem saving image with key '" + cacheKey + "' to cache file " + physicalFilePath, ex);
                }
            }
        }

        private void RemovedCallback(String key, Object value, CacheItemRemovedReason reason)
        {
            try
            {
                // The value is the physical path stored by CacheFileForLater. Failures such as a
                // file already removed by CachedFileManager are only logged.
                File.Delete((string)value);
            }
            catch (Exception ex)
            {
                log.Error("Problem deleting file '" + value + "' from the cache after it expired", ex);
            }
        }

        private byte[] GetAnimatedGif(ImageTemplate template, bool addWatermark)
        {
            // Each top-level element becomes one frame. The frame is drawn alone on a fresh bitmap
            // of the template's size, with the background cleared and the element's overridden
            // config, and the element's Duration is used as the frame delay.
            AnimatedGifEncoder e = new AnimatedGifEncoder();
            e.SetQuality(1);
            e.SetDispose(AnimatedGifEncoderConstants.DM_REVERT);
            using(MemoryStream ms = new MemoryStream())
            {
                e.Start(ms);
                e.SetRepeat(0);
                foreach (TemplateElementHolder templateElementHolder in template.Elements)
                {
                    using (Bitmap bmp = new Bitmap(template.Width, template.Height))
                    {
                        using (Graphics g = Graphics.FromImage(bmp))
                        {
                            g.PageUnit = template.GraphicsUnit;
                            g.Clear(template.BackgroundColor);
                            ElementConfig eConfig = GetConfigClone(templateElementHolder);
                            List<TemplateElementHolder> childElements = GetChildrenConfigClones(
                                                                        templateElementHolder.ChildElements);
                            var drawContext = new DrawContext(g, template, null, eConfig, childElements, bmp.Size);
                            templateElementHolder.Element.Draw(drawContext);
                            if (addWatermark)
                            {
                                // The watermark is drawn separately on every frame, after the
                                // element.
                                this.addWatermark(g);
                            }
                        }
                        Bitmap rotatedBitmap;
                        if (template.Rotation != 0)
                        {
                            rotatedBitmap = ImageUtility.RotateImage(bmp, template.BackgroundColor,
                                                                     template.Rotation);
                        }
                        else
                        {
                            rotatedBitmap = bmp;
                        }
                        e.SetDelay((int)templateElementHolder.Config.Duration);
                        e.AddFrame(rotatedBitmap);
                        // Only the rotated copy is disposed here. The using block disposes the
                        // original bitmap.
                        if (rotatedBitmap != bmp) rotatedBitmap.Dispose();
                    }
                    
                }
                e.Finish();
                return ms.ToArray();
            }
        }

        private void addWatermark(Graphics g)
        {
            g.DrawString("Generated by ImageTemplate.NET",
                         new Font(FontFamily.GenericSansSerif, 12f),
                         new SolidBrush(Color.Red),
                         new PointF(1, 1));
        }

        private byte[] GetBitmap(ImageTemplate template, string contentType, bool addWatermark)
        {
            // A 1x1 bitmap provides a Graphics for measuring when the template gives no size.
            // Configs are cloned once up front so that measuring and drawing use the same
            // overridden values.
            Bitmap bmp = new Bitmap(1, 1);
            List<TemplateElementHolder> elementHolders = new List<TemplateElementHolder>();
            foreach (TemplateElementHolder elementHolder in template.Elements)
            {
                var eConfig = GetConfigClone(elementHolder);
                var childElements = GetChildrenConfigClones(elementHolder.ChildElements);
                elementHolders.Add(new TemplateElementHolder(elementHolder.Element, eConfig, childElements));
             }

            int maxWidth;
            int maxHeight;

            // If either dimension is 0, the canvas size is the furthest right and bottom edge over
            // all element bounds, starting from -1. Bounds (10,5,100,20) and (0,40,50,10) give
            // width 110 and height 50. With no elements both stay -1, which the Bitmap constructor
            // rejects.
            if ((template.Width == 0) || (template.Height == 0))
            {
                maxWidth = -1;
                maxHeight = -1;
                using (Graphics calcBoundsG = Graphics.FromImage(bmp))
                {
                    foreach (TemplateElementHolder holder in elementHolders)
                    {
                        // Size.Empty is passed because the canvas size is not known while
                        // measuring.
                        var context = new DrawContext(calcBoundsG, template, null, holder.Config, holder.ChildElements, Size.Empty);
                        Rectangle bounds = holder.Element.GetBounds(context);
                        if ((bounds.Top + bounds.Height) > maxHeight)
                        {
                            maxHeight = bounds.Top + bounds.Height;
                        }
                        if ((bounds.Left + bounds.Width) > maxWidth)
                        {
                            maxWidth = bounds.Left + bounds.Width;
                        }
                    }
                }
            }
            else
            {
                maxWidth = template.Width;
                maxHeight = template.Height;
            }

            bmp.Dispose();
            using (bmp = new Bitmap(maxWidth, maxHeight))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.PageUnit = template.GraphicsUnit;
                    g.Clear(template.BackgroundColor);
                    foreach (TemplateElementHolder holder in elementHolders)
                    {
                        var context = new DrawContext(g, template, null, holder.Config, holder.ChildElements, new Size(maxWidth, maxHeight));
                        holder.Element.Draw(context);
                    }

                    // Quality 100 goes to whichever encoder is chosen; the JPEG encoder uses it.
                    long quality = 100L;
                    EncoderParameter qualityParam = new EncoderParameter(
                        System.Drawing.Imaging.Encoder.Quality, quality);

                    EncoderParameters encoderParams = new EncoderParameters(1);
                    encoderParams.Param[0] = qualityParam;
               
                    Bitmap rotatedBitmap = bmp;
                    if (template.Rotation != 0)
                    {
                        rotatedBitmap = ImageUtility.RotateImage(bmp, template.BackgroundColor, template.Rotation);
                    }

                    if (addWatermark)
                    {
                        this.addWatermark(g);
                    }
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // The content type here comes from GetImageContentType(ImageFormat), so it
                        // is one of image/jpeg, image/gif, image/png or image/bmp, each of which
                        // matches a built-in GDI+ encoder MIME type.
                        rotatedBitmap.Save(ms, GetCodecInfo(contentType), encoderParams);
                        if (rotatedBitmap != bmp) rotatedBitmap.Dispose();
                        return ms.ToArray();
                    }
                }
            }
        }

        private Bitmap GetBitmapWithCorrectPalette(Bitmap bmp)
        {
            OctreeQuantizer quantizer = new OctreeQuantizer(255, 8);
            return quantizer.Quantize(bmp); 
        }

        private ElementConfig GetConfigClone(TemplateElementHolder elementHolder)
        {
            // Reads HttpContext.Current, so it needs the request's thread. "<Id>.<Property>=v"
            // sets a scalar property, and "<Id>.<Property>[n]=v" sets slot n of an array property.
            // For Id "title", "title.Text=Hi" sets Text. "title.Offsets[2]=5" on a one-item int
            // array grows it to three, keeps slot 0, leaves slot 1 at 0 and stores 5 in slot 2.
            HttpContext currentContext = HttpContext.Current;
            ElementConfig eConfig = elementHolder.Config.Clone();
            foreach (string key in currentContext.Request.QueryString.Keys)
            {
                if (key != null)
                {
                    string prefix = eConfig.Id + ".";
                    if (key.StartsWith(prefix))
                    {
                        string configKey = key.Substring(prefix.Length);
                        if (configKey.EndsWith("]"))
                        {
                            // For "Offsets[2]", indexStart is 8, indexStop is 9, indexS is "2" and
                            // configKey becomes "Offsets". A key with no '[' gives indexStart 0,
                            // and an empty index such as "a[]" fails TryParse; both are skipped.
                            int indexStart = configKey.LastIndexOf('[') + 1;
                            int indexStop = configKey.LastIndexOf(']');

                            string indexS = configKey.Substring(indexStart, indexStop - indexStart);
                            int index;
                            if (indexStart == 0 || !int.TryParse(indexS, out index))
                            {
                                log.Warn("Ignoring unreadable index in '" + key + "'");
                                continue;
                            }
                            configKey = configKey.Substring(0, indexStart - 1);

                            string val = currentContext.Request.QueryString[key];
                            PropertyInfo pInfo = eConfig.GetType().GetProperty(configKey);
                            // An indexed key that names an unknown property, or a property that is
                            // not an array, is silently ignored.
                            if ((pInfo != null) && (pInfo.PropertyType.IsArray))
                            {
                                Type elementType = pInfo.PropertyType.GetElementType();
                                Array values = (Array)pInfo.GetValue(eConfig, null);
                                int currentLength = (values == null) ? 0 : values.Length;
                                // a request can only fill as many new slots as it has query-string values
                                if (index < 0 || index > currentLength + currentContext.Request.QueryString.Count)
                                {
                                    log.Warn("Ignoring out of range index " + index + " for '" + key + "'");
                                    continue;
                                }
                                if (values == null)
                                {
                                    values = Array.CreateInstance(elementType, index + 1);
                                }
                                else
                                {
                                    if (index >= values.Length)
                                    {
                                        Array longerValues = Array.CreateInstance(elementType, index + 1);
                                        Array.Copy(values, longerValues, values.Length);
                                        values = longerValues;
                                    }
                                }
                                // A value that Convert.ChangeType cannot turn into the element
                                // type throws here, and nothing in this method catches it.
                                object convertedValue = Convert.ChangeType(val, elementType);
                                values.SetValue(convertedValue, index);

                                pInfo.SetValue(eConfig, values, null);
                            }
                        }
                        else
                        {
                            PropertyInfo pInfo = eConfig.GetType().GetProperty(configKey);
                            if (pInfo != null)
                            {
                                // Properties marked with DesignTimePropertyAttribute cannot be
                                // changed through the query string.
                                if (!IsPropertyReadOnly(pInfo))
                                {
                                    ImageTemplateManager.setConvertedValue(
                                            currentContext.Request.QueryString[key],
                                            pInfo,
                                            eConfig);
                                }
                            }
                            
                        }
                    }
                }
            }
            return eConfig;
        }

        private bool IsPropertyReadOnly(PropertyInfo p)
        {
            foreach (Attribute a in p.GetCustomAttributes(true))
            {
                if (a is DesignTimePropertyAttribute)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the whole child tree recursively. Each child's config is cloned and overridden by
        /// its own Id, while the Element objects are shared, not copied.
        /// </summary>
        private List<TemplateElementHolder> GetChildrenConfigClones(List<TemplateElementHolder> currentChildElements)
        {
            List<TemplateElementHolder> returnValue = new List<TemplateElementHolder>();
            foreach (TemplateElementHolder elementHolder in currentChildElements)
            {
                returnValue.Add(new TemplateElementHolder(elementHolder.Element, GetConfigClone(elementHolder), 
                                                          GetChildrenConfigClones(elementHolder.ChildElements)));
            }
            return returnValue;
        }

        /// <summary>
        /// Returns null when no installed encoder has the given MIME type.
        /// </summary>
        private static ImageCodecInfo GetCodecInfo(string mimeType)
        {
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo encoder in encoders)
            {
                if (encoder.MimeType == mimeType)
                {
                    return encoder;
                }
            }
            return null;
        }

        private string GetImageContentType(string fileName)
        {
            // The leading dot is removed and the result is lowercased, so "c:\cache\abc.Png" gives
            // "image/png".
            string extension = Path.GetExtension(fileName);
            if (extension.StartsWith("."))
            {
                extension = extension.Substring(1);
            }
            return ("image/" + extension).ToLower();
        }

        private string GetImageContentType(ImageFormat format)
        {
            if (format == ImageFormat.Jpeg)
            {
                return "image/jpeg";
            }
            if (format == ImageFormat.Gif)
            {
                return "image/gif";
            }
            if (format == ImageFormat.Png)
            {
                return "image/png";
            }
            if (format == ImageFormat.Bmp)
            {
                return "image/bmp";
            }
            // Any format other than the four above is labelled image/bmp.
            return "image/bmp";
        }
        #endregion
    }
}

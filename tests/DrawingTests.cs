/*
 * Unit tests for the drawing helpers and for template loading: colour parsing, font fitting, image
 * rotation, palette-based and frequency-based quantizing, the configuration section handler, and
 * reading a templates file. Bitmaps are built in memory with known pixels and checked after
 * conversion; indexed results are read back by a helper that copies the raw index bytes of the
 * first row. The template test loads a file below the shared site fixture root and follows an
 * element back to its panel parent.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;
using ImageManipulation;
using ImageTemplateNet;
using Lantadex.Drawing;
using Xunit;

public class DrawingTests
{
    [Fact]
    public void ColorUtilityReadsHexAndNamedColours()
    {
        // An eight-digit hex value carries alpha first and a six-digit one gets full alpha;
        // lower-case digits and a known colour name also parse, while an empty string yields
        // Color.Empty.
        Assert.Equal(Color.FromArgb(255, 0xFF, 0xEE, 0xDD).ToArgb(), ColorUtility.GetColor("#FFEEDD").ToArgb());
        Assert.Equal(Color.FromArgb(0x80, 0x12, 0x34, 0x56).ToArgb(), ColorUtility.GetColor("#80123456").ToArgb());
        Assert.Equal(Color.Red.ToArgb(), ColorUtility.GetColor("Red").ToArgb());
        Assert.Equal(Color.Empty, ColorUtility.GetColor(""));
        Assert.Equal(Color.FromArgb(255, 0, 0x1F, 0).ToArgb(), HexColor.GetColorFromHex("FF001F00").ToArgb());
        Assert.Equal(Color.FromArgb(255, 0, 0x1F, 0).ToArgb(), HexColor.GetColorFromHex("001F00").ToArgb());
        Assert.Equal(Color.FromArgb(255, 0xFF, 0xEE, 0xDD).ToArgb(), ColorUtility.GetColor("#ffeedd").ToArgb());
    }

    [Fact]
    public void FontUtilityShrinksInHalfPointsDownToTheMinimum()
    {
        using (var bmp = new Bitmap(10, 10))
        using (Graphics g = Graphics.FromImage(bmp))
        using (var font = new Font("DejaVu Sans", 20))
        {
            var box = new SizeF(90, 40);
            // The fitted font shrinks from 20 points in half-point steps until the wrapped text
            // fits the 90 by 40 box, never going below the minimum of 4; when nothing fits, as in
            // the 5 by 5 box, the minimum is returned.
            Font fit = FontUtility.GetClosestFit(g, font, "Hello there", box, 4);
            Assert.InRange(fit.Size, 4.5f, 19.5f);
            Assert.Equal(0, (20 - fit.Size) % 0.5f);
            SizeF measured = g.MeasureString("Hello there", fit, (int)box.Width);
            Assert.True(measured.Width <= box.Width && measured.Height <= box.Height);
            Assert.Equal(6, FontUtility.GetClosestFit(g, font, "Hello there", new SizeF(5, 5), 6).Size);

            float textWidth = g.MeasureString("Hello there", font).Width;
            var narrow = new RectangleF(3, 4, 10, 10);
            // A bounds rectangle narrower than the measured text is widened to the text width
            // times 1.05; a wide enough one comes back unchanged.
            Assert.Equal(textWidth * 1.05f, FontUtility.GetClosestBoundsFit(g, font, "Hello there", box, narrow).Width, 2);
            var wide = new RectangleF(3, 4, 1000, 10);
            Assert.Equal(wide, FontUtility.GetClosestBoundsFit(g, font, "Hello there", box, wide));
        }
    }

    [Fact]
    public void RotateImageTurnsTheImageOnItsBackground()
    {
        using (var square = new Bitmap(40, 40))
        {
            using (Graphics g = Graphics.FromImage(square))
            {
                g.Clear(Color.Red);
            }
            // Even at 0 degrees a new bitmap of the same size comes back.
            Bitmap copy = ImageUtility.RotateImage(square, Color.Blue, 0);
            Assert.NotSame(square, copy);
            Assert.Equal(square.Size, copy.Size);

            // At 45 degrees a 40 pixel square spans about 40 times the square root of 2, near 57
            // pixels, so the result grows; the corner shows the blue background and the centre
            // keeps the red source.
            Bitmap turned = ImageUtility.RotateImage(square, Color.Blue, 45);
            Assert.InRange(turned.Width, 56, 66);
            Assert.InRange(turned.Height, 55, 60);
            Assert.Equal(Color.Blue.ToArgb(), turned.GetPixel(2, 2).ToArgb());
            Assert.Equal(Color.Red.ToArgb(), turned.GetPixel(turned.Width / 2, turned.Height / 2).ToArgb());
        }
    }

    [Fact]
    public void PaletteQuantizerMapsPixelsToTheNearestEntry()
    {
        // Palette order sets the expected indexes: the reddish pixel maps to 0, the bluish one to
        // 1, and the fully transparent grey to 2, the first transparent entry, even though entry 3
        // is closer in RGB.
        var palette = new ArrayList { Color.Red, Color.Blue, Color.Transparent, Color.FromArgb(0, 1, 1, 1) };
        using (var bmp = new Bitmap(3, 1, PixelFormat.Format32bppArgb))
        {
            bmp.SetPixel(0, 0, Color.FromArgb(200, 30, 40));
            bmp.SetPixel(1, 0, Color.FromArgb(20, 10, 180));
            bmp.SetPixel(2, 0, Color.FromArgb(0, 90, 90, 90));
            Bitmap quantized = new PaletteQuantizer(palette).Quantize(bmp);
            Assert.Equal(PixelFormat.Format8bppIndexed, quantized.PixelFormat);
            Assert.Equal(new byte[] { 0, 1, 2 }, Indexes(quantized));
            Assert.Equal(Color.Blue.ToArgb(), quantized.Palette.Entries[1].ToArgb());
        }
    }

    [Fact]
    public void OctreeQuantizerKeepsTheMostFrequentColours()
    {
        using (var bmp = new Bitmap(4, 1, PixelFormat.Format32bppArgb))
        {
            bmp.SetPixel(0, 0, Color.Green);
            bmp.SetPixel(1, 0, Color.Green);
            bmp.SetPixel(2, 0, Color.White);
            bmp.SetPixel(3, 0, Color.FromArgb(250, 250, 250));
            // With 8 bits per channel nothing is masked. Green counts 2 and each white counts 1,
            // so green takes index 0 and only one white fits in the 2-colour palette; the other
            // white maps to it as the nearest, giving 0,0,1,1 whichever white wins the tie.
            Bitmap quantized = new OctreeQuantizer(2, 8).Quantize(bmp);
            Assert.Equal(new byte[] { 0, 0, 1, 1 }, Indexes(quantized));
            Assert.Equal(Color.Green.ToArgb(), quantized.Palette.Entries[0].ToArgb());
        }
    }

    /// <summary>
    /// Copies only the first row, which is enough for these one-pixel-high bitmaps; at 8bpp each
    /// index is one byte.
    /// </summary>
    private static byte[] Indexes(Bitmap indexed)
    {
        BitmapData data = indexed.LockBits(new Rectangle(0, 0, indexed.Width, 1), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
        var row = new byte[indexed.Width];
        System.Runtime.InteropServices.Marshal.Copy(data.Scan0, row, 0, row.Length);
        indexed.UnlockBits(data);
        return row;
    }

    [Fact]
    public void ConfigurationSectionNeedsEveryAttribute()
    {
        var handler = new ImageGenerationConfigurationSectionHandler();
        var doc = new XmlDocument();
        // A cache time that is not a number falls back to 60 seconds, but a missing attribute
        // throws ConfigurationException naming it.
        doc.LoadXml("<imageTemplate config='~/t.config' imageCacheDir='~/cache' defaultCacheTimeSeconds='soon' />");
        var config = (ImageTemplateConfiguration)handler.Create(null, null, doc.DocumentElement);
        Assert.Equal("~/t.config", config.ConfigFilePath);
        Assert.Equal(60, config.DefaultCacheTimeSeconds);

        doc.DocumentElement.RemoveAttribute("imageCacheDir");
        var ex = Assert.Throws<ConfigurationException>(() => handler.Create(null, null, doc.DocumentElement));
        Assert.Contains("'imageCacheDir'", ex.Message);
    }

    /// <summary>
    /// A derived type that passes a templates file path to the base constructor.
    /// </summary>
    private class FileTemplateManager : ImageTemplateManager
    {
        public FileTemplateManager(string configPath) : base(configPath)
        {
        }
    }

    [Fact]
    public void TemplatesFileIsReadInlineAndThroughConfigSource()
    {
        string web = Path.Combine(SiteFixture.Root, "ImageTemplateNet", "web");
        var manager = new FileTemplateManager(Path.Combine(web, "templates.config"));
        // The file defines seven templates; a null or unknown id gives null rather than throwing.
        Assert.Equal(7, manager.GetTemplates().Count);
        Assert.Equal("defaultTemplate", manager.GetDefaultTemplate().Id);
        Assert.Equal(ImageFormat.Png, manager.GetDefaultTemplate().ImageFormat);
        Assert.Null(manager.GetTemplate(null));
        Assert.Null(manager.GetTemplate("nope"));

        ImageTemplate external = manager.GetTemplate("external");
        Assert.Equal(100, external.Width);
        Assert.Equal(ImageFormat.Bmp, external.ImageFormat);
        // The external template's base directory is the folder its own file sits in, named
        // templates.
        Assert.Equal("templates", external.BaseDirectory.Name);

        TemplateElementHolder text = manager.GetTemplate("panel").GetElementHolderById("cardText");
        Assert.IsType<TextTemplateElement>(text.Element);
        // The text element's config points back to the panel that holds it, whose angle range runs
        // from -10 to 10.
        var card = (PanelElementConfig)text.Config.ParentElement;
        Assert.Equal(-10f, card.Angle.Start);
        Assert.Equal(10f, card.Angle.End);
        // The card image's size resolves to 120 by 80 through its config's parent chain.
        Assert.Equal(new Size(120, 80), manager.GetTemplate("panel").GetElementHolderById("cardImage").Config.Size);
    }
}

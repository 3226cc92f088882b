/*
 * Exercises the image handler end to end over HTTP against the single server that SiteFixture
 * starts for the whole class. Helpers compare pixels with a tolerance and count the pixels that
 * match a predicate. The tests write into the served copy (templates.config, images, cache) and
 * later tests in the class see those changes. Several tests sleep 10.5 seconds so that their steps
 * fall within a ten-second configuration reload window. A unique n parameter makes a URL that no
 * earlier request has used.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

/// <summary>
/// Requests the templates of the site's templates.config from ImageGenerationHandler as served by
/// mono-fastcgi-server4 behind nginx, and reads the images that come back.
/// </summary>
public class SiteTests : IClassFixture<SiteFixture>
{
    private readonly SiteFixture m_Site;

    public SiteTests(SiteFixture site)
    {
        m_Site = site;
    }

    /// <summary>
    /// Each of the four channels, alpha included, must differ by at most the tolerance. For
    /// example, (200,0,0) against Red (255,0,0) differs by 55 in R and fails at the default of 40.
    /// </summary>
    private static bool Near(Color actual, Color expected, int tolerance = 40)
    {
        return Math.Abs(actual.R - expected.R) <= tolerance && Math.Abs(actual.G - expected.G) <= tolerance
            && Math.Abs(actual.B - expected.B) <= tolerance && Math.Abs(actual.A - expected.A) <= tolerance;
    }

    /// <summary>
    /// Right and Bottom are exclusive, so a Rectangle(0,40,240,10) covers rows 40 to 49. Any area
    /// outside the bitmap makes GetPixel throw.
    /// </summary>
    private static int Count(Bitmap bmp, Func<Color, bool> match, Rectangle area)
    {
        int count = 0;
        for (int y = area.Top; y < area.Bottom; y++)
            for (int x = area.Left; x < area.Right; x++)
                if (match(bmp.GetPixel(x, y))) count++;
        return count;
    }

    private static int Count(Bitmap bmp, Func<Color, bool> match)
    {
        return Count(bmp, match, new Rectangle(Point.Empty, bmp.Size));
    }

    private static bool IsRed(Color c)
    {
        return c.R > 150 && c.G < 100 && c.B < 100;
    }

    private Bitmap Png(string query)
    {
        return m_Site.GetImage(query, "image/png");
    }

    [Theory]
    [InlineData("defaultTemplate", "image/png", 240, 60, "#FFFFFF")]
    [InlineData("photo", "image/jpeg", 160, 120, "#336699")]
    [InlineData("external", "image/bmp", 100, 50, "Green")]
    public void RendersATemplateByName(string template, string contentType, int width, int height, string background)
    {
        Bitmap bmp = m_Site.GetImage("template=" + template, contentType);
        Assert.Equal(new Size(width, height), bmp.Size);
        // The pixel one in from the left and two up from the bottom is expected to show only the
        // background. FromHtml accepts both "#336699" and the name "Green".
        Assert.True(Near(bmp.GetPixel(1, height - 2), ColorTranslator.FromHtml(background), 8), bmp.GetPixel(1, height - 2).ToString());
    }

    [Fact]
    public void SizesTheImageToItsElementsWhenWidthOrHeightIsZero()
    {
        Bitmap bmp = Png("template=autosize");
        Assert.InRange(bmp.Width, 100, 200);
        Assert.InRange(bmp.Height, 20, 40);
        // Dark ink inside the rightmost 15 columns shows that the computed width ends close to the
        // content.
        Assert.True(Count(bmp, c => c.R < 100, new Rectangle(bmp.Width - 15, 0, 15, bmp.Height)) > 0);
    }

    [Fact]
    public void RequestOverridesElementSettings()
    {
        Bitmap bmp = Png("template=defaultTemplate&title.Text=MMMM&title.ForeColor=Red&title.Italic=true");
        Assert.True(Count(bmp, IsRed) > 50);

        // These files are written into the served copy and remain there for the later tests of the
        // class.
        File.Copy(Path.Combine(m_Site.Site, "images", "blank.png"), Path.Combine(m_Site.Site, "images", "white.png"), true);
        using (var red = new Bitmap(40, 40))
        {
            using (Graphics g = Graphics.FromImage(red)) g.Clear(Color.Red);
            red.Save(Path.Combine(m_Site.Site, "images", "red.png"), ImageFormat.Png);
        }
        // Parameters[0]=red points the image element at the red.png written just above.
        Assert.True(IsRed(m_Site.GetImage("template=photo&img.Parameters[0]=red", "image/jpeg").GetPixel(70, 60)));
        // out of range indexes and design-time settings are left alone
        Bitmap ignored = m_Site.GetImage("template=photo&img.Parameters[-1]=red&img.DefaultImageUrl=~/images/red.png", "image/jpeg");
        Assert.True(Near(ignored.GetPixel(70, 60), Color.White));
    }

    [Theory]
    [InlineData("")]
    [InlineData("template=nothing")]
    public void UnknownOrMissingTemplateGivesTheDefault(string query)
    {
        // An empty query still sends "&n=default"; both the missing and the unknown name are
        // expected to come back at the default template's 240x60.
        Assert.Equal(new Size(240, 60), Png(query + "&n=default").Size);
    }

    private HashSet<string> CachedFiles()
    {
        // The cache folder may not exist until the first cached image, and GetFiles would throw
        // without it. The set holds full paths.
        Directory.CreateDirectory(m_Site.CacheDir);
        return new HashSet<string>(Directory.GetFiles(m_Site.CacheDir));
    }

    [Fact]
    public void SameUrlIsAnsweredFromTheCachedFileUntilItExpires()
    {
        // after a reload, so that no other reload purges the folder within the next ten seconds
        Thread.Sleep(10500);
        // the panel's angle is random, so only the cached file gives the same bytes twice
        string query = "template=panel&n=" + Guid.NewGuid();
        HashSet<string> before = CachedFiles();
        byte[] first = m_Site.Get(query).Body;
        string[] added = CachedFiles().Except(before).ToArray();
        // Exactly one new file shows that the first request stored its image on disk.
        Assert.Single(added);
        Assert.Equal(first, m_Site.Get(query).Body);
        Assert.Equal("image/png", m_Site.Get(query).ContentType);

        // past defaultCacheTimeSeconds the entry is gone (Mono's cache drops it when it is asked
        // for), its file is deleted and the image is drawn again
        Thread.Sleep(6000);
        Assert.NotEqual(first, m_Site.Get(query).Body);
        Assert.False(File.Exists(added[0]), "the expired entry kept its file");
    }

    [Fact]
    public void CleanerDeletesCachedFilesUnusedForAnHour()
    {
        // Called only so that the cache folder exists before files are written into it.
        CachedFiles();
        string old = Path.Combine(m_Site.CacheDir, "old.Png");
        string fresh = Path.Combine(m_Site.CacheDir, "fresh.Png");
        File.WriteAllText(old, "old");
        File.WriteAllText(fresh, "fresh");
        // Only the old file's last access time is moved back two hours; the fresh one keeps the
        // current time and must survive.
        File.SetLastAccessTime(old, DateTime.Now.AddHours(-2));

        // Allows the cleaner up to 80 seconds to act, and stops early once the old file is gone.
        for (int wait = 0; wait < 80 && File.Exists(old); wait++) Thread.Sleep(1000);
        Assert.False(File.Exists(old));
        Assert.True(File.Exists(fresh));
        File.Delete(fresh);
    }

    [Fact]
    public void ConfigurationIsReloadedAfterTenSecondsAndPurgesTheCache()
    {
        // The wait lets the previous reload window lapse, so the request below starts a new window
        // and the config edit falls inside it.
        Thread.Sleep(10500);
        Png("template=defaultTemplate&n=" + Guid.NewGuid());
        string config = Path.Combine(m_Site.Site, "templates.config");
        File.WriteAllText(config, File.ReadAllText(config).Replace("</templates>",
            "<template id=\"added\" width=\"30\" height=\"20\" backgroundColor=\"Red\" imageFormat=\"Png\" /></templates>"));
        string stale = Path.Combine(m_Site.CacheDir, "stale.Png");
        File.WriteAllText(stale, "stale");

        // Within the window, "added" is still unknown and falls back to the 240-wide default, and
        // the stale file stays.
        Assert.Equal(240, Png("template=added&n=1").Width);
        Assert.True(File.Exists(stale));
        Thread.Sleep(10500);
        Assert.Equal(new Size(30, 20), Png("template=added&n=2").Size);
        Assert.False(File.Exists(stale));
    }

    [Fact]
    public void AnimationShowsEachElementAsALoopingFrame()
    {
        SiteFixture.Response response = m_Site.Get("template=animation");
        Assert.Equal("image/gif", response.ContentType);
        byte[] gif = response.Body;
        var delays = new List<int>();
        // Scans for GIF graphic control extensions (0x21 0xF9 with block size 4). The delay is the
        // little-endian 16-bit value at offsets 4 and 5, in hundredths of a second; bytes 0x32
        // 0x00 give 50.
        for (int i = 0; i + 5 < gif.Length; i++)
            if (gif[i] == 0x21 && gif[i + 1] == 0xF9 && gif[i + 2] == 4) delays.Add(gif[i + 4] | gif[i + 5] << 8);
        Assert.Equal(new[] { 50, 100, 50 }, delays);
        // This is the NETSCAPE2.0 application extension with a 3-byte sub-block, id 1 and loop
        // count 0, which means loop forever.
        Assert.Contains("NETSCAPE2.0\u0003\u0001\0\0", Encoding.ASCII.GetString(gif));

        var bmp = new Bitmap(new MemoryStream(gif));
        Assert.Equal(3, bmp.GetFrameCount(FrameDimension.Time));
        Assert.True(Count(bmp, IsRed) > 10);
        bmp.SelectActiveFrame(FrameDimension.Time, 1);
        // The second frame is expected to hold blue ink rather than red.
        Assert.True(Count(bmp, c => c.B > 150 && c.R < 100) > 10);
        // a percentage size is of the frame's size
        bmp.SelectActiveFrame(FrameDimension.Time, 2);
        Assert.True(Near(bmp.GetPixel(60, 20), Color.White));
    }

    [Fact]
    public void RotationTurnsTheWholeImageOnItsBackground()
    {
        Bitmap bmp = m_Site.GetImage("template=rotated", "image/gif");
        // The bounds exceed the template's unrotated size because the turned image is enlarged to
        // contain its corners.
        Assert.InRange(bmp.Width, 120, 130);
        Assert.InRange(bmp.Height, 90, 100);
        // The bottom-left corner is expected to be uncovered yellow background.
        Assert.True(Near(bmp.GetPixel(0, bmp.Height - 1), Color.Yellow, 8));
        Assert.True(Count(bmp, c => c.R < 100 && c.G < 100) > 20);
    }

    [Fact]
    public void TextFallsBackToSansSerifAndAutoFitsItsBox()
    {
        Bitmap fallback = Png("template=defaultTemplate&title.FontFamily=NoSuchFont");
        // Blue ink still appears when the font family does not exist, so the text was drawn with a
        // fallback.
        Assert.True(Count(fallback, c => c.B > 80 && c.R < 60) > 50);

        // 40pt does not fit the 220x40 box at 10,10; AutoFit shrinks it until it does
        Func<Color, bool> ink = c => c.R < 150;
        Bitmap big = Png("template=defaultTemplate&title.FontSize=40");
        // Without AutoFit, the 40pt title spills ink into rows 40 to 49.
        Assert.True(Count(big, ink, new Rectangle(0, 40, 240, 10)) > 0);
        Bitmap fitted = Png("template=defaultTemplate&title.FontSize=40&title.AutoFit=true");
        Assert.True(Count(fitted, ink) > 50);
        // Rows 40 to 59 stay free of ink once AutoFit has shrunk the text.
        Assert.Equal(0, Count(fitted, ink, new Rectangle(0, 40, 240, 20)));
    }

    [Fact]
    public void ImageFallsBackToTheDefaultImageAndStaysInItsFolders()
    {
        Bitmap bmp = m_Site.GetImage("template=photo&img.Parameters[0]=missing", "image/jpeg");
        // The missing image gives way to the default image, which is expected to be white at
        // (110,100), while (140,60) keeps the template's #336699 background.
        Assert.True(Near(bmp.GetPixel(110, 100), Color.White));
        Assert.True(Near(bmp.GetPixel(140, 60), Color.FromArgb(0x33, 0x66, 0x99)));

        SiteFixture.Response refused = m_Site.Get("template=photo&img.Parameters[0]=../../../../etc/x");
        // A parameter that climbs out of the image folders is refused with a 500 whose body
        // contains "Security Violation".
        Assert.Equal(HttpStatusCode.InternalServerError, refused.Status);
        Assert.Contains("Security Violation", refused.Text);
    }

    /// <summary>
    /// Shadow and border are switched off so that the only pixels drawn come from the panel and its
    /// children.
    /// </summary>
    private const string StillPanel = "template=panel&card.DropShadowX=0&card.DropShadowY=0&card.BorderWidth=0";

    [Fact]
    public void PanelDrawsItsChildrenAtItsPosition()
    {
        Bitmap bmp = Png(StillPanel + "&card.Angle=0");
        Assert.True(Near(bmp.GetPixel(100, 100), Color.White));
        Assert.True(Near(bmp.GetPixel(20, 15), Color.FromArgb(0x33, 0x66, 0x99), 8));

        Bitmap framed = Png("template=panel&card.Angle=0");
        // With the default shadow and border, the test expects black at (40,70), dark grey
        // 0x404040 at (157,70) and white inside at (100,70).
        Assert.True(Near(framed.GetPixel(40, 70), Color.Black, 8));
        Assert.True(Near(framed.GetPixel(157, 70), Color.FromArgb(0x40, 0x40, 0x40), 8));
        Assert.True(Near(framed.GetPixel(100, 70), Color.White));
    }

    [Fact]
    public void PanelRandomAngleStaysWithinItsRange()
    {
        // 120x40 turned by 20 to 21 degrees (either way) stands 79 to 80 pixels high
        for (int n = 0; n < 4; n++)
        {
            Bitmap bmp = Png(StillPanel + "&card.Height=40&card.Angle=20,21&n=" + n);
            // Collects every row that holds a magenta-like pixel (R and B above 200). The span is
            // first to last inclusive, and the 74 to 82 range allows slack around the 79 to 80
            // expected.
            int[] rows = Enumerable.Range(0, bmp.Height)
                .Where(y => Count(bmp, c => c.R > 200 && c.B > 200, new Rectangle(0, y, bmp.Width, 1)) > 0).ToArray();
            Assert.InRange(rows.Last() - rows.First() + 1, 74, 82);
        }
    }

    [Fact]
    public void ThrottleLeavesTheWatermarkOffInThisEdition()
    {
        for (int n = 0; n < 12; n++)
        {
            // Twelve distinct URLs are requested, and none may contain red pixels.
            Assert.Equal(0, Count(m_Site.GetImage("template=external&n=" + n, "image/bmp"), IsRed));
        }
    }
}

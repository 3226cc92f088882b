using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;

/// <summary>
/// Serves a copy of the site with start-site.sh (mono-fastcgi-server4 behind nginx on
/// 127.0.0.1:8080), with this build's assemblies in its bin/.
/// </summary>
public class SiteFixture : IDisposable
{
    /// <summary>
    /// Resolved once per test run by walking up from the test output folder to the first ancestor
    /// that holds start-site.sh.
    /// </summary>
    public static readonly string Root = FindRoot();
    /// <summary>
    /// A new GUID per fixture gives each run its own folder; the "N" format writes it as 32 hex
    /// digits with no hyphens.
    /// </summary>
    public readonly string Site = Path.Combine(Path.GetTempPath(), "imagetemplatenet-" + Guid.NewGuid().ToString("N"));
    private readonly HttpClient m_Client = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:8080/") };

    public SiteFixture()
    {
        Copy(new DirectoryInfo(Path.Combine(Root, "ImageTemplateNet", "web")), Site);
        Directory.CreateDirectory(Path.Combine(Site, "bin"));
        // The assemblies come from the test output folder; File.Copy without overwrite would throw
        // if bin already held them, which is why Copy skips bin.
        foreach (string name in new[] { "ImageTemplateNet", "Lantadex.Common", "Stubs", "log4net", "Antlr4.StringTemplate" })
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".dll"), Path.Combine(Site, "bin", name + ".dll"));
        }
        Run(Path.Combine(Root, "start-site.sh") + " " + Site + " --no-build");
        // A failed connection yields a Response whose Status is 0, so polling goes on; the
        // assertion fails on the poll after the sixtieth one-second sleep.
        for (int tries = 0; Get("template=defaultTemplate").Status != HttpStatusCode.OK; tries++)
        {
            Xunit.Assert.True(tries < 60, "the site did not start");
            Thread.Sleep(1000);
        }
    }

    public string CacheDir
    {
        get { return Path.Combine(Site, "cache"); }
    }

    public Response Get(string query)
    {
        try
        {
            // Result blocks until the request finishes and wraps transport failures, such as a
            // refused connection, in the AggregateException caught below.
            HttpResponseMessage response = m_Client.GetAsync("ImageGeneration.axd?" + query).Result;
            return new Response
            {
                Status = response.StatusCode,
                ContentType = response.Content.Headers.ContentType == null ? null : response.Content.Headers.ContentType.MediaType,
                Body = response.Content.ReadAsByteArrayAsync().Result
            };
        }
        catch (AggregateException)
        {
            return new Response();
        }
    }

    public Bitmap GetImage(string query, string contentType)
    {
        Response response = Get(query);
        // The message includes the body text so that a server error page appears in the test
        // output.
        Xunit.Assert.True(response.Status == HttpStatusCode.OK, query + " gave " + response.Status + ": " + response.Text);
        Xunit.Assert.True(response.ContentType == contentType, query + " gave " + response.ContentType);
        return new Bitmap(new MemoryStream(response.Body));
    }

    public void Dispose()
    {
        Run("nginx -c /tmp/imagetemplatenet-nginx.conf -s stop; pkill -f 'fastcgi-mono-server4.*127.0.0.1:9000'");
        Directory.Delete(Site, true);
    }

    public class Response
    {
        public HttpStatusCode Status;
        public string ContentType;
        public byte[] Body = new byte[0];

        public string Text
        {
            get { return System.Text.Encoding.UTF8.GetString(Body); }
        }
    }

    private static void Run(string command)
    {
        // Double quotes in the command are escaped so that the whole command stays one argument to
        // bash -c.
        var info = new ProcessStartInfo("bash", "-c \"" + command.Replace("\"", "\\\"") + "\"") { UseShellExecute = false };
        using (Process process = Process.Start(info))
        {
            process.WaitForExit();
        }
    }

    private static void Copy(DirectoryInfo source, string target)
    {
        Directory.CreateDirectory(target);
        foreach (FileInfo file in source.GetFiles())
        {
            file.CopyTo(Path.Combine(target, file.Name));
        }
        foreach (DirectoryInfo dir in source.GetDirectories())
        {
            // Skipped at every depth, so the copy starts with an empty cache and a bin folder that
            // holds only what the constructor adds.
            if (dir.Name != "bin" && dir.Name != "cache")
            {
                Copy(dir, Path.Combine(target, dir.Name));
            }
        }
    }

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "start-site.sh")))
        {
            dir = dir.Parent;
        }
        return dir.FullName;
    }
}

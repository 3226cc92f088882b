using System;
using System.IO;

public class SiteFixture
{
    public static readonly string Root = FindRoot();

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

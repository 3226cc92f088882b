<%@ Application Language="C#" %>
<script runat="server">
    // The cleaner deletes cached images that have not been used for an hour.
    void Application_Start(object sender, EventArgs e)
    {
        log4net.Config.XmlConfigurator.Configure();
        ImageTemplateNet.CachedFileManager.Instance.Start();
    }

    void Application_End(object sender, EventArgs e)
    {
        ImageTemplateNet.CachedFileManager.Instance.Stop();
    }
</script>

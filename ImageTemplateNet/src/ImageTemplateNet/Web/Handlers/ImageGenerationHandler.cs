/*
 * Hands each HTTP request to the shared TemplateImageGeneratorWorker; this handler holds no state
 * of its own, so it reports itself reusable.
 */
namespace ImageTemplateNet.Web.Handlers
{
    using System.Drawing.Drawing2D;
    using System.Web;
    using log4net;
    using Lantadex.Drawing;

    public class ImageGenerationHandler : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            TemplateImageGeneratorWorker.Instance.ProcessRequest(context);
        }
        public bool IsReusable
        {
            get { return true; }
        }
    }
}

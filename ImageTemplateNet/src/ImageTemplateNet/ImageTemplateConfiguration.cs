/*
 * Holds the values of the imageTemplate configuration section: a config file path, the virtual
 * path of the image cache folder, and the default cache lifetime in seconds.
 * TemplateImageGeneratorWorker and CachedFileManager read these values through Instance.
 */
namespace ImageTemplateNet
{
    using System;
    using System.Configuration;
    using System.Web;

	using log4net;

    public class ImageTemplateConfiguration
    {
        private String configFilePath;
        private string imageCacheDir;
        private int defaultCacheTimeSeconds;

        public static ImageTemplateConfiguration Instance
        {
            get
            {
                return (ImageTemplateConfiguration)ConfigurationSettings.GetConfig("imageTemplate");
            }
        }

        public ImageTemplateConfiguration(string configFilePath, string imageCacheDir, string defaultCacheTimeSeconds)
        {
            this.configFilePath = configFilePath;
            this.imageCacheDir = imageCacheDir;
            // Text that does not parse as an integer, including null or empty text, gives 60
            // seconds. "0" parses to 0, which makes the worker skip writing cache files.
            if (!int.TryParse(defaultCacheTimeSeconds,out this.defaultCacheTimeSeconds))
            {
                this.defaultCacheTimeSeconds = 60;
            }
        }

        public string ConfigFilePath
        {
            get
            {
                return this.configFilePath;
            }
        }

        public string ImageCacheDirectoryPath
        {
            get
            {
                return imageCacheDir;
            }
        }

        public int DefaultCacheTimeSeconds
        {
            get
            {
                return defaultCacheTimeSeconds;
            }
        }
    }
}

// Stand-in for the outside library ImageManager: the image-server settings. The public image host
// address comes from the appSetting "ImgWebIp" (empty when not set).
using System.Configuration;

namespace ImageManager
{
    public static class ImageInfo
    {
        public static string ImgWebIp
        {
            get { return ConfigurationManager.AppSettings["ImgWebIp"] ?? ""; }
        }
    }
}

// Stand-in for the outside library WebFileLoader: writes <script>/<link> tags for a page's client files into
// the page header (paths relative to the application root, or to Settings.Basepath when one is set).
using System;
using System.Text;
using System.Web;
using System.Web.UI;

namespace WebFileLoader
{
    public class Settings
    {
        public string Basepath { get; set; }
        public string Themes { get; set; }
    }

    public class WebFile
    {
        public WebFile(string path) { Path = path; }
        public string Path { get; private set; }
        public static implicit operator WebFile(string s) { return new WebFile(s); }
    }

    public class FileLoader
    {
        private readonly Settings _settings;
        private readonly Page _page;
        private string _stamp;

        public FileLoader(Settings settings, Page page)
        {
            _settings = settings ?? new Settings();
            _page = page;
        }

        // test mode: make the browser fetch each file anew instead of its cached copy
        public void ClearFileTM()
        {
            _stamp = DateTime.Now.Ticks.ToString();
        }

        public void InitJs(WebFile[] files)
        {
            var sb = new StringBuilder();
            foreach (WebFile f in files)
            {
                if (f == null || string.IsNullOrEmpty(f.Path)) continue;
                string url = Url(f.Path);
                if (f.Path.Split('?')[0].EndsWith(".css", StringComparison.OrdinalIgnoreCase))
                    sb.AppendFormat("<link rel=\"stylesheet\" type=\"text/css\" href=\"{0}\" />\n", HttpUtility.HtmlAttributeEncode(url));
                else
                    sb.AppendFormat("<script type=\"text/javascript\" src=\"{0}\"></script>\n", HttpUtility.HtmlAttributeEncode(url));
            }
            if (_page.Header != null)
                _page.Header.Controls.Add(new LiteralControl(sb.ToString()));
            else
                _page.ClientScript.RegisterClientScriptBlock(typeof(FileLoader), sb.ToString(), sb.ToString(), false);
        }

        private string Url(string path)
        {
            string url;
            if (path.Contains("://")) url = path;
            else if (!string.IsNullOrEmpty(_settings.Basepath)) url = _settings.Basepath.TrimEnd('/') + "/" + path.TrimStart('/');
            else url = VirtualPathUtility.ToAbsolute("~/" + path.TrimStart('/'));
            if (_stamp != null) url += (url.Contains("?") ? "&" : "?") + "_t=" + _stamp;
            return url;
        }
    }
}

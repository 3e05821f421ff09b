// Stand-in for the outside logging library BFLogFactory: a category logger that appends lines to
// log files (folder from the appSetting "LogPath", else "log" under the application's folder).
using System;
using System.IO;
using System.Text;

namespace BFLogFactory
{
    public class LogWriter
    {
        private static readonly object _lock = new object();
        private readonly string _category;

        public LogWriter(string category)
        {
            _category = category;
        }

        public void Debug(params object[] args) { Write("DEBUG", args); }
        public void Info(params object[] args) { Write("INFO", args); }
        public void Error(params object[] args) { Write("ERROR", args); }
        public void Fatal(params object[] args) { Write("FATAL", args); }

        private void Write(string level, object[] args)
        {
            var sb = new StringBuilder();
            sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append(' ').Append(level).Append(' ');
            if (args != null)
            {
                foreach (var a in args)
                {
                    sb.Append(Format(a)).Append(' ');
                }
            }
            try
            {
                string dir = System.Configuration.ConfigurationManager.AppSettings["LogPath"];
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log");
                }
                Directory.CreateDirectory(dir);
                string file = Path.Combine(dir, _category + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
                lock (_lock)
                {
                    File.AppendAllText(file, sb.ToString().TrimEnd() + Environment.NewLine, Encoding.UTF8);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        private static string Format(object a)
        {
            if (a == null) return "null";
            var dt = a as System.Data.DataTable;
            if (dt != null)
            {
                var sb = new StringBuilder("[table " + dt.TableName + ": " + dt.Rows.Count + " rows]");
                foreach (System.Data.DataRow r in dt.Rows) sb.Append(" {").Append(string.Join(",", r.ItemArray)).Append('}');
                return sb.ToString();
            }
            if (a is string || a is Exception || a.GetType().IsPrimitive) return a.ToString();
            var props = a.GetType().GetProperties();
            if (props.Length == 0) return a.ToString();
            var s = new StringBuilder(a.GetType().Name + "{");
            foreach (var p in props)
            {
                if (p.GetIndexParameters().Length > 0) continue;
                object v;
                try { v = p.GetValue(a, null); } catch (Exception) { continue; }
                if (v != null) s.Append(p.Name).Append('=').Append(v).Append(';');
            }
            return s.Append('}').ToString();
        }
    }

    /// <summary>Named only by a using alias (OrderKdph_h.cs); no member of it is called.</summary>
    public static class LogFactory
    {
    }
}

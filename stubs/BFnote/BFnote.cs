// Stand-in for the outside SMS library BFnote (loaded by NoteBLL with Assembly.Load("BFnote"); the
// sender class name and its string properties come from B2C_NOTEJKDEF rows). No SMS gateway can be
// reached here: BFnote.OutboxNote "sends" by appending the message to a daily file in the folder
// named by its OutboxDir row (relative paths under the application folder).
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace BFnote
{
    public interface IBFnoteBase
    {
        bool send(string phone, string content, out string msg);
    }

    public class OutboxNote : IBFnoteBase
    {
        public string OutboxDir { get; set; }

        public bool send(string phone, string content, out string msg)
        {
            msg = "";
            string[] phones = (phone ?? "").Split(',', ';').Select(p => p.Trim()).Where(p => p != "").ToArray();
            if (phones.Length == 0 || phones.Any(p => p.Length != 11 || p[0] != '1' || !p.All(char.IsDigit)))
            {
                msg = "手机号码不正确:" + phone;
                return false;
            }
            if (string.IsNullOrEmpty(content))
            {
                msg = "短信内容为空";
                return false;
            }
            if (string.IsNullOrEmpty(OutboxDir))
            {
                msg = "发送接口未设置OutboxDir";
                return false;
            }
            try
            {
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, OutboxDir);
                Directory.CreateDirectory(dir);
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + string.Join(",", phones) + "\t"
                    + content.Replace("\r", " ").Replace("\n", " ") + Environment.NewLine;
                lock (typeof(OutboxNote))
                {
                    File.AppendAllText(Path.Combine(dir, "sms_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"), line, new UTF8Encoding(false));
                }
                return true;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return false;
            }
        }
    }
}

// Stand-in for Microsoft.JScript.dll (not shipped by Mono): the JavaScript global functions
// decodeURIComponent (UTF-8 %XX sequences) and unescape (%XX and %uXXXX) that the pages call.
using System;
using System.Globalization;
using System.Text;

namespace Microsoft.JScript
{
    public static class GlobalObject
    {
        public static string decodeURIComponent(object encodedURI)
        {
            return Uri.UnescapeDataString(Convert.ToString(encodedURI));
        }

        public static string unescape(object @string)
        {
            string s = Convert.ToString(@string);
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                int v;
                if (s[i] == '%' && i + 6 <= s.Length && s[i + 1] == 'u' && int.TryParse(s.Substring(i + 2, 4), NumberStyles.AllowHexSpecifier, null, out v))
                { sb.Append((char)v); i += 5; }
                else if (s[i] == '%' && i + 3 <= s.Length && int.TryParse(s.Substring(i + 1, 2), NumberStyles.AllowHexSpecifier, null, out v))
                { sb.Append((char)v); i += 2; }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }
    }
}

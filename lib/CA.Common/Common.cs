using System;
using System.Text;

namespace CA.Common
{
    public class Common
    {
        /// <summary>
        /// Decodes URL-safe Base64 ('-' and '_' for '+' and '/', padding optional) to UTF-8 text:
        /// the links carry their data this way because the launchers strip '/' from a link.
        /// </summary>
        public static string FromUrlSafeBase64String(string base64)
        {
            string s = base64.Replace('-', '+').Replace('_', '/');
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
            return Encoding.UTF8.GetString(Convert.FromBase64String(s));
        }

        public static string ToUrlSafeBase64String(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// The client's machine, sent with each post.
        /// </summary>
        public static string GetClientInfo()
        {
            return string.Format("{0}|{1}|{2}", Environment.MachineName, Environment.UserName, Environment.OSVersion);
        }
    }
}

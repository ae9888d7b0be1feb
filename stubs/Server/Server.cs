// Stand-in for the update host (http://updates.example) and for the web system that DALVEDEX
// posts its signatures to. It serves a folder's files by GET and answers a POST with a reply
// made from the fields it received. Start: mono Server.exe [folder] [prefix]; the defaults are
// the www folder beside it and http://+:80/.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Server
{
    public class Server
    {
        /// <summary>The fields of the last POST.</summary>
        public static NameValueCollection LastPost;

        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        public Server(string folder, string prefix)
        {
            this.folder = folder;
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private static void Main(string[] args)
        {
            string folder = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "www");
            string prefix = args.Length > 1 ? args[1] : "http://+:80/";
            new Server(folder, prefix);
            Console.WriteLine("Serving {0} at {1}", folder, prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                byte[] body;
                if (context.Request.HttpMethod == "POST")
                {
                    string form = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    LastPost = new NameValueCollection();
                    foreach (string pair in form.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] kv = pair.Split(new[] { '=' }, 2);
                        LastPost.Add(Unescape(kv[0]), kv.Length > 1 ? Unescape(kv[1]) : "");
                    }
                    body = Encoding.UTF8.GetBytes("已收到: " + string.Join(", ", LastPost.AllKeys.Select(k => string.Format("{0}({1})", k, LastPost[k].Length))));
                }
                else
                {
                    string path = Path.Combine(folder, context.Request.Url.AbsolutePath.TrimStart('/'));
                    body = File.Exists(path) ? File.ReadAllBytes(path) : null;
                    if (body == null)
                    {
                        context.Response.StatusCode = 404;
                        body = new byte[0];
                    }
                }
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private static string Unescape(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }
    }
}

/*
 * Fetches over HTTP in two ways. The static HttpGet returns a body as UTF-8 text. The instance
 * DownFile copies a response to a file and reports through three events, each carrying the
 * caller's contextId so that one handler can tell downloads apart. DownFile is synchronous, so the
 * events are raised on the thread that called it.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace CA.Common
{
    public class HttpHelper
    {
        public delegate void DownLoadProgressChangedEventHandler(long value, long max, string contextId = "");
        public delegate void DownLoadCompletedEventHandler(string downFilePath, string contextId = "");
        public delegate void ErrorMsgEventHandler(string content, string contextId = "");

        public event DownLoadProgressChangedEventHandler DownLoadProgressChanged;
        public event DownLoadCompletedEventHandler DownLoadCompleted;
        public event ErrorMsgEventHandler ErrorMsg;

        /// <summary>
        /// GETs url, with data as its query when not empty, and returns the body.
        /// </summary>
        public static string HttpGet(string url, string data)
        {
            // data is appended as it stands, without escaping. For example, url "a?x=1" with data
            // "y=2" becomes "a?x=1&y=2".
            if (!string.IsNullOrEmpty(data))
            {
                url += (url.Contains("?") ? "&" : "?") + data;
            }
            // Failures such as an error status throw to the caller; HttpGet itself catches
            // nothing.
            using (WebResponse response = WebRequest.Create(url).GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Downloads url to filePath, raising DownLoadProgressChanged as it goes, then
        /// DownLoadCompleted; ErrorMsg instead when the download fails.
        /// </summary>
        public void DownFile(string url, string filePath, string name, string contextId)
        {
            try
            {
                using (WebResponse response = WebRequest.Create(url).GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = File.Create(filePath))
                {
                    byte[] buffer = new byte[8192];
                    long value = 0;
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        value += read;
                        // The maximum is never below the bytes read so far. When the length is
                        // unknown (ContentLength is -1), a first read of 8192 bytes reports (8192,
                        // 8192).
                        DownLoadProgressChanged?.Invoke(value, Math.Max(response.ContentLength, value), contextId);
                    }
                }
            }
            catch (Exception ex)
            {
                // The message is prefixed with name, for example "<name>: <exception message>".
                // Returning here means DownLoadCompleted isn't raised, and whatever was written to
                // filePath is left in place.
                ErrorMsg?.Invoke(string.Format("{0}: {1}", name, ex.Message), contextId);
                return;
            }
            // Raised only after the using blocks have closed the file, so handlers can open it.
            DownLoadCompleted?.Invoke(filePath, contextId);
        }
    }
}

/*
 * Small helpers for fetching remote text: CreateGetHttpResponse issues a GET and returns the open
 * response, and GetResponseString reads that response to the end in the given encoding.
 */
using System.IO;
using System.Net;
using System.Text;

namespace IxteRix.Common
{
    /// <summary>
    /// HTTP 请求
    /// </summary>
    public class HttpHelpers
    {
        /// <summary>
        /// GET 请求；userAgent、cookies 只在给出时带上
        /// </summary>
        public static HttpWebResponse CreateGetHttpResponse(string url, int timeout, string userAgent, CookieCollection cookies)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            // Timeout is in milliseconds; startup passes 5000. On expiry or a non-success status,
            // GetResponse throws WebException to the caller.
            request.Timeout = timeout;
            if (!string.IsNullOrEmpty(userAgent))
            {
                request.UserAgent = userAgent;
            }
            if (cookies != null)
            {
                request.CookieContainer = new CookieContainer();
                // The cookies are tied to the request URI so that they are sent with this request.
                request.CookieContainer.Add(request.RequestUri, cookies);
            }
            return (HttpWebResponse)request.GetResponse();
        }

        /// <summary>
        /// 读出响应的全部内容
        /// </summary>
        public static string GetResponseString(HttpWebResponse webresponse, Encoding encoding)
        {
            using (Stream stream = webresponse.GetResponseStream())
            {
                StreamReader reader = new StreamReader(stream, encoding);
                return reader.ReadToEnd();
            }
        }
    }
}

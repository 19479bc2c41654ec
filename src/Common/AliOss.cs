/*
 * Wraps access to an Alibaba Cloud OSS bucket, plus a few local helpers used in an update flow.
 * The OSS helpers read a stored object as text, write a byte range of an object into a caller's
 * stream, fetch an object's size, and save a remote XML file into the application directory. Each
 * OSS call builds a fresh client through the client property, which copies the host and port of
 * the system default proxy when one is set. SaveSysVerInfo depends on GetObject and writes its
 * text to disk. The other members are independent helpers for part counting, directory creation,
 * unzipping, XML-to-DataSet conversion and a wininet connectivity check.
 */
using System;
using System.IO;
using System.Text;
using Aliyun.OpenServices.OpenStorageService;
using Aliyun.OpenServices;
using System.Xml;
using System.Windows;
using System.Runtime.InteropServices;
using System.Net;
using System.Reflection;
using System.Data;
using System.Xml.Schema;

namespace IxteRix.Common
{
    /// <summary>
    /// 阿里云OSS服务 静态类
    /// </summary>
    class AliOss
    {
        private const string accessKeyId = "YOUR_ACCESS_KEY_ID";
        private const string accessKeySecret = "YOUR_ACCESS_KEY_SECRET";
        private const string endpoint = "https://oss-cn-beijing.aliyuncs.com";
        /// <summary>
        /// Built once from the endpoint constant and shared by every client the property creates.
        /// </summary>
        private static Uri endpointUri = new Uri(endpoint);
        /// <summary>
        /// Used only by IsConnectedInternet; the connection flags it returns through the out
        /// parameter are ignored.
        /// </summary>
        [DllImport("wininet")]
        private extern static bool InternetGetConnectedState(out int connectionDescription, int reservedValue);

        /// <summary>
        /// 先取http代理.如果有.就用代理，如果没有就直用
        /// </summary>
        private static OssClient client
        {
            // A new OssClient is created on every read, so no client state carries over between
            // calls.
            get
            {

                IWebProxy defaultProxy = System.Net.WebRequest.DefaultWebProxy;
                // Reads the non-public WebProxy property of the default proxy by reflection; only
                // the host and port of its address are passed on.
                System.Reflection.PropertyInfo pi = defaultProxy.GetType().GetProperty("WebProxy", BindingFlags.NonPublic | BindingFlags.Instance);
                System.Net.WebProxy webProxy = pi.GetValue(defaultProxy, null) as System.Net.WebProxy;
                // A null Address means no proxy is configured, so the client connects directly.
                if (webProxy.Address != null)
                {
                    ClientConfiguration conf = new ClientConfiguration();
                    conf.ProxyHost = webProxy.Address.Host;
                    conf.ProxyPort = webProxy.Address.Port;
                    return new OssClient(endpointUri, accessKeyId, accessKeySecret, conf);
                }
                else
                {
                    return new OssClient(endpointUri, accessKeyId, accessKeySecret);
                }
            }
        }

        /// <summary>
        /// 获取文件对象返回字符串
        /// </summary>
        /// <param name="bucketName"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetObject(string bucketName, string key)
        {
            try
            {
                // Fetches the whole object in one request. Any failure, including a missing key,
                // is written to the console, and the method returns an empty string instead of
                // throwing.
                OssObject ossObject = client.GetObject(bucketName, key);
                StringBuilder sb = new System.Text.StringBuilder("");
                using (Stream ossStream = ossObject.Content)
                {
                    Byte[] buf = new byte[1024];
                    int bytesRead = 0;
                    // One Decoder is kept across reads, so a multi-byte character split between
                    // two 1024-byte chunks is still joined correctly. chars is sized by
                    // GetMaxCharCount(1024), so one decoded chunk always fits.
                    Decoder decoder = System.Text.Encoding.Default.GetDecoder();
                    char[] chars = new char[System.Text.Encoding.Default.GetMaxCharCount(1024)];

                    while ((bytesRead = ossStream.Read(buf, 0, 1024)) != 0)
                    {
                        int charCount = decoder.GetChars(buf, 0, bytesRead, chars, 0);
                        sb.Append(chars, 0, charCount);
                    }
                    return sb.ToString();
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Get object failed. {0}", ex.Message);
            }
            return "";
        }

        /// <summary>
        /// 分段下载文件
        /// </summary>
        /// <param name="bufferedStream"></param>
        /// <param name="startPos"></param>
        /// <param name="endPos"></param>
        /// <param name="localFilePath"></param>
        /// <param name="bucketName"></param>
        /// <param name="fileKey"></param>
        public static void Download(BufferedStream bufferedStream, long startPos, long endPos, string localFilePath, string bucketName, string fileKey)
        {
            Stream ossStream = null;
            try
            {
                var getObjectRequest = new GetObjectRequest(bucketName, fileKey);
                // Both ends of the range are inclusive, so 0 and 1048575 fetch the first 1,048,576
                // bytes.
                getObjectRequest.SetRange(startPos, endPos);
                OssObject ossObject = client.GetObject(getObjectRequest);
                Byte[] buffer = new byte[1024 * 1024];   //设置读取缓冲大小
                int bytesRead = 0;

                // Seeking to startPos puts each range at the same offset it has in the object, so
                // ranges can be written into one file in any order.
                bufferedStream.Seek(startPos, SeekOrigin.Begin);

                ossStream = ossObject.Content;

                while ((bytesRead = ossStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    bufferedStream.Write(buffer, 0, bytesRead);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on both success and failure, so the OSS content stream is released either
                // way. bufferedStream is neither flushed nor closed here.
                if (ossStream != null)
                    ossStream.Dispose();
            }
        }

        /// <summary>
        /// 计算文件分段上传
        /// </summary>
        /// <param name="fileLength"></param>
        /// <param name="partSize"></param>
        /// <returns></returns>
        public static int CalPartCount(long fileLength, long partSize)
        {
            // Ceiling division. For example, a length of 10 and a part size of 4 give 2 with a
            // remainder of 2, so 3 parts; an exact multiple adds no extra part. A part size of 0
            // throws.
            int partCount = (int)(fileLength / partSize);
            if (fileLength % partSize != 0)
            {
                partCount++;
            }
            return partCount;
        }

        /// <summary>
        /// 保存阿里云上的系统更新内容 
        /// </summary>
        public static bool SaveSysVerInfo(string SysVerUrl)
        {
            try
            {
                // 单独复制UpdateLog.xml  让UpdateTool能检测系统是否已经更新
                string UpdateLogFile = AppDomain.CurrentDomain.BaseDirectory + FrameworkInfomation.GetXmlInfoFileName;
                // The old copy is deleted before downloading. If the download or parse then fails,
                // the file stays gone and the method returns false.
                if (File.Exists(UpdateLogFile))
                {
                    File.Delete(UpdateLogFile);
                }

                XmlDocument doc = new XmlDocument();
                // With a null resolver, external resources referenced by the XML are not fetched
                // while loading.
                doc.XmlResolver = null;
                string keys = FrameworkInfomation.NewSysVerFol;
                // The key is NewSysVerFol/SysVerUrl/file name, so folder "v" and SysVerUrl "2"
                // give "v/2/" plus the name. A failed GetObject returns an empty string, LoadXml
                // throws on it, and the catch returns false.
                doc.LoadXml(GetObject(FrameworkInfomation.BucketName, keys + "/" + SysVerUrl + "/" + FrameworkInfomation.GetXmlInfoFileName));
                doc.Save(UpdateLogFile);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 获取一个文件夹如果没有.创建
        /// </summary>
        public static string GetDir(string dirName)
        {
            //查找文件夹方法一致采用相对路径
            string tempMainFol = dirName;
            // A relative name resolves against the current working directory. CreateDirectory also
            // creates any missing parent folders, and the input string is returned unchanged.
            if (!Directory.Exists(tempMainFol))
            {
                Directory.CreateDirectory(tempMainFol);
            }
            return tempMainFol;
        }

        /// <summary>
        /// 获取OSS文件大小
        /// </summary>
        public static long GetObjectSize(string bucketName, string key)
        {
            try
            {
                // Only metadata is requested, not content. Any error returns 0, so a 0 result
                // cannot tell an empty object from a missing one.
                var meta = client.GetObjectMetadata(bucketName, key);
                return meta.ContentLength;

            }
            catch (Exception)
            {
            }
            return 0;
        }

        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="objPam">[0]文件名, [1]解压目录</param>
        public static void UnSysZip(object[] objPam)
        {
            // Both arguments arrive packed in one object array; fewer than two elements or a null
            // element throws here.
            string fileToUnzip = objPam[0].ToString();
            string extractFolder = objPam[1].ToString();
            FolderZip z = new FolderZip();
            z.Extract(fileToUnzip, extractFolder, 4096);
        }

        /// <summary>
        /// 找到XML中的节点并转换为DataSet
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="nodeName"></param>
        /// <param name="tj"></param>
        /// <returns></returns>
        public static DataSet ConvertXMLToDataSet(XmlDocument doc, string nodeName, string tj)
        {
            try
            {
                // nodeName is an XPath evaluated from the root element, and only its first match
                // is used.
                XmlNodeList xnl = doc.DocumentElement.SelectNodes(nodeName); //指定节点名
                if (xnl != null && xnl.Count > 0)
                {
                    XmlNode xn;
                    // An empty tj uses the matched node itself; otherwise tj is a further XPath
                    // searched inside it.
                    if (tj.Length == 0)
                    {
                        xn = xnl[0];
                    }
                    else
                    {
                        xn = xnl[0].SelectSingleNode(tj);
                    }

                    // Null is returned for no match, for a childless node and for any exception,
                    // so callers cannot tell these cases apart.
                    if (xn != null && xn.ChildNodes.Count > 0)
                    {
                        DataSet ds = new DataSet();
                        // The node's outer XML is re-read, so the DataSet infers its tables from
                        // that subtree only.
                        XmlTextReader reader = new XmlTextReader(new StringReader(xn.OuterXml));
                        ds.ReadXml(reader);
                        return ds;
                    }
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 获取网络链接状态
        /// </summary>
        /// <returns></returns>
        public static bool IsConnectedInternet()
        {
            int Description = 0;
            // True means the system reports some connection, not that the OSS endpoint is
            // reachable.
            if (InternetGetConnectedState(out Description, 0))
                return true;
            else return false;
        }
    }
}

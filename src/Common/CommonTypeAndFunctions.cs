/*
 * Static helpers shared across the program. Settings come from the XML config file in the program
 * folder, which is reread on every lookup. Other helpers post usage logs, read the machine GUID
 * from the registry, sign text with a user certificate, open or message an external program, zip a
 * folder, and call methods in helper assemblies loaded by path at run time. config, PushLogs and
 * GetOldTssbData catch and log their own errors and return a fallback value.
 */
using IxteRix.ProcessMessageManagement;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace IxteRix.Common
{
    /// <summary>
    /// 公共方法
    /// </summary>
    public static class CommonTypeAndFunctions
    {
        /// <summary>
        /// 弹出消息的数据
        /// </summary>
        public class NotifyData
        {
            public string smsTitle { get; set; }
            public string smsUrl { get; set; }
        }

        /// <summary>
        /// 读取程序目录下 hszs_config.xml 根节点下 key 节点的内容，没有时返回 ""
        /// </summary>
        public static string config(string key)
        {
            return config(null, key);
        }

        /// <summary>
        /// 读取 hszs_config.xml 根节点下 section/key 节点的内容，没有时返回 ""
        /// </summary>
        public static string config(string section, string key)
        {
            try
            {
                // The file is read anew on every call, so values saved at startup are seen without
                // any caching. A missing file or bad XML is logged and gives "".
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(AppDomain.CurrentDomain.BaseDirectory + "hszs_config.xml");
                XmlNode node = xmlDoc.DocumentElement;
                if (!string.IsNullOrEmpty(section))
                {
                    node = node.SelectSingleNode(section);
                }
                // The key is an XPath relative to the chosen node. For example,
                // config("app","url") returns the text of element url inside element app under the
                // root. An absent section or key gives "".
                node = node == null ? null : node.SelectSingleNode(key);
                return node == null ? "" : node.InnerText;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                return "";
            }
        }

        /// <summary>
        /// 读取文件全部内容（与写入时一样用 Encoding.Default），文件不存在时返回 ""
        /// </summary>
        public static string readfile(string path)
        {
            if (!File.Exists(path))
            {
                return "";
            }
            return File.ReadAllText(path, Encoding.Default);
        }

        /// <summary>
        /// 保存页面随 token 传来的用户编号和地区
        /// </summary>
        public static void checkuserToken(Dictionary<string, string> dicResult)
        {
            // Keys that are absent leave the earlier values in place. A null dictionary throws.
            if (dicResult.ContainsKey("yhuuid"))
            {
                FrameworkInfomation.yhuuid = dicResult["yhuuid"];
            }
            if (dicResult.ContainsKey("areaCode"))
            {
                FrameworkInfomation.areaCode = dicResult["areaCode"];
            }
        }

        /// <summary>
        /// 上报行为日志，token 的每一项作为同名请求头
        /// </summary>
        public static void PushLogs(string json, Dictionary<string, string> token)
        {
            try
            {
                // Any failure here is logged and swallowed, so the caller is never told. This
                // includes a null token, a header the request refuses, and an error status.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(FrameworkInfomation.PushLogUrl);
                request.Method = "POST";
                request.ContentType = "application/json";
                foreach (KeyValuePair<string, string> item in token)
                {
                    request.Headers.Add(item.Key, item.Value);
                }
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                request.ContentLength = bytes.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
                request.GetResponse().Close();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// 本机的 MachineGuid
        /// </summary>
        public static string GetRegGuid()
        {
            // The 64-bit view is requested explicitly so that a 32-bit process reads the real key
            // rather than the redirected one. A missing key, or a value that is not a string,
            // gives null.
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            {
                return key == null ? null : key.GetValue("MachineGuid") as string;
            }
        }

        /// <summary>
        /// 用当前用户证书库中第一张带私钥的证书做 PKCS#7 签名，返回 Base64；没有证书时返回 ""
        /// </summary>
        public static string SignWithP7(string text)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                // Takes the first certificate that has a private key, in the store's own
                // enumeration order. If there is none, the result is "".
                X509Certificate2 cert = store.Certificates.Cast<X509Certificate2>().FirstOrDefault(c => c.HasPrivateKey);
                if (cert == null)
                {
                    return "";
                }
                // The content is not detached, so the encoded message carries the UTF-8 text as
                // well as the signature.
                SignedCms signedCms = new SignedCms(new ContentInfo(Encoding.UTF8.GetBytes(text)));
                signedCms.ComputeSignature(new CmsSigner(cert));
                return Convert.ToBase64String(signedCms.Encode());
            }
            finally
            {
                // The store is closed on every path, including the early return and any exception
                // from signing, which still reaches the caller.
                store.Close();
            }
        }

        /// <summary>
        /// start 为 true 时打开 TSSB；msg 不为空时发给正在运行的 TSSB 主窗口
        /// </summary>
        public static void TssbStart(string msg, string privatePath, bool start)
        {
            if (start)
            {
                new Tssb().InternalOpenTSSB(privatePath);
            }
            if (!string.IsNullOrEmpty(msg))
            {
                // Opening, when requested, happens first, but the process is then looked up by
                // name without waiting. If none is running, the message is dropped. A process
                // without a main window gives a zero handle.
                Process tssb = Process.GetProcessesByName("TSSB").FirstOrDefault();
                if (tssb != null)
                {
                    ProcessMessageManager.Default.SendMessage(tssb.MainWindowHandle, msg);
                }
            }
        }

        /// <summary>
        /// 把旧申报系统目录下的文件加密打包到同名 zip 中
        /// </summary>
        public static string GetOldTssbData(ref string path)
        {
            JObject jResult = new JObject();
            try
            {
                // For path C:\data\old\ the archive is C:\data\old.zip. Any old archive is deleted
                // first, so the existence check below reflects only this run.
                string zipPath = path.TrimEnd('\\') + ".zip";
                if (File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }
                new FolderZip().ZipFileDir(path, zipPath, true);
                if (File.Exists(zipPath))
                {
                    jResult["code"] = "1";
                    jResult["path"] = zipPath;
                }
                else
                {
                    jResult["code"] = "0";
                    jResult["Msg"] = "目录不存在或没有文件：" + path;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                jResult["code"] = "0";
                jResult["Msg"] = ex.Message;
            }
            return jResult.ToString();
        }

        /// <summary>
        /// 调用 dllPath 处辅助程序集的 BGDDecrypt
        /// </summary>
        public static string BGDDecrypt(ref string dllPath, string file, string proCode, string finalNum)
        {
            // The result is cast to string: null stays null, and any other type throws.
            return (string)InvokeHelper(dllPath, "BGDDecrypt", file, proCode, finalNum);
        }

        /// <summary>
        /// 调用 dll 处辅助程序集的 DownLoadBGD
        /// </summary>
        public static void DownLoadBGD(ref string path, ref string dll, ref string param, ref StringBuilder log)
        {
            // log is passed as the same StringBuilder object, so any text the called method
            // appends is visible to the caller.
            InvokeHelper(dll, "DownLoadBGD", path, param, log);
        }

        /// <summary>
        /// 加载程序集并调用其中同名的公共静态方法，失败时抛出
        /// </summary>
        private static object InvokeHelper(string dllPath, string methodName, params object[] args)
        {
            // Searches the exported types in order and takes the first public static method with
            // that name. If no type has one, First throws before the try is reached.
            MethodInfo method = Assembly.LoadFrom(dllPath).GetExportedTypes()
                .Select(t => t.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static))
                .First(m => m != null);
            try
            {
                return method.Invoke(null, args);
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the called method's own exception instead of the reflection wrapper
                // around it.
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// 写异常日志
        /// </summary>
        public static void WriteExceptionLog(Exception exception, string text)
        {
            // The text is logged just before the exception. Both records name WriteExceptionLog as
            // the method, because caller info is filled in at this call.
            LogHelper.LogInfo(text);
            LogHelper.LogError(exception);
        }
    }
}

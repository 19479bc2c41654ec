/*
 * Locates, launches and checks the version of an external TSSB.exe program. GetTssbPath scans the
 * all-users desktop and then the current user's desktop for a shortcut with a given name, resolves
 * its target and accepts the folder only when two dependency files sit beside it. getVersion reads
 * the installed version from a copy's config file, GetOnlineInfo asks the server for an area's
 * version, and isUpdate or isSbxtUpdate compare the two. InternalOpenTSSB starts the copy under
 * the application's base directory with elevation. The class keeps no state between calls, so its
 * methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WshShell = IWshRuntimeLibrary.WshShell;
using IWshShortcut = IWshRuntimeLibrary.IWshShortcut;

namespace IxteRix.Common
{
    class Tssb
    {
        /// <summary>
        /// File name joined onto the private folder by InternalOpenTSSB.
        /// </summary>
        private const string TSSBAppName = "TSSB.exe";

        [DllImport("shfolder.dll", CharSet = CharSet.Auto)]
        private static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, int dwFlags, StringBuilder lpszPath);

        /// <summary>
        /// Capacity given to the StringBuilder that SHGetFolderPath fills.
        /// </summary>
        private const int MaxPath = 260;
        /// <summary>
        /// CSIDL value that makes SHGetFolderPath return the all-users desktop folder.
        /// </summary>
        private const int CsidlCommonDesktopdirectory = 25;
        
        /// <summary>
        /// Adds the full paths of the folder's top-level files to the caller's list; subfolders are
        /// not searched, and earlier entries in the list are kept.
        /// </summary>
        private void GetFolderFiles(string strPath, List<string> listfile)
        {
            DirectoryInfo dir = new DirectoryInfo(strPath);
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                listfile.Add(file.FullName);
            }

        }
        /// <summary>
        /// 获取公共桌面快捷方式地址
        /// </summary>
        /// <returns></returns>
        public string GetAllUsersDesktopFolderPath()
        {
            StringBuilder sb = new StringBuilder(MaxPath);
            // The status returned by SHGetFolderPath is ignored, so GetTssbPath relies on its
            // Directory.Exists check to reject an unusable result.
            SHGetFolderPath(IntPtr.Zero, CsidlCommonDesktopdirectory, IntPtr.Zero, 0, sb);
            return sb.ToString();
        }
        /// <summary>
        /// 通过快捷方式获取实际路径
        /// </summary>
        /// <param name="linkpath"></param>
        /// <returns></returns>
        public string GetPathBylink(string linkpath)
        {
            // A missing .lnk file gives an empty string, which fails File.Exists in GetTssbPath,
            // so that shortcut is skipped.
            if (File.Exists(linkpath))
            {
                //桌面存在指定程序

                WshShell wshShell = new WshShell();
                // CreateShortcut on an existing .lnk loads that shortcut, so TargetPath is the
                // file it points to.
                IWshShortcut shortcut = (IWshShortcut)wshShell.CreateShortcut(linkpath);

                //绝对路径
                return shortcut.TargetPath;
            }
            else
            {
                return "";
            }


        }
        /// <summary>
        /// 查找后台所依赖的目录
        /// </summary>
        /// <param name="tssbName">目录名称</param>
        /// <returns>TSSB|0:配置未下载成功</returns>
        public string GetTssbPath(string tssbName)
        {
            // Public desktop files are added first, so a matching shortcut there wins over one on
            // the user's own desktop.
            List<string> listfile = new List<string>();

            //公共桌面快捷方式
            if (Directory.Exists(GetAllUsersDesktopFolderPath()))
            {
                GetFolderFiles(GetAllUsersDesktopFolderPath(), listfile);
            }

            //登录用户快捷方式
            if (Directory.Exists(Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory)))
            {
                GetFolderFiles(Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory), listfile);
            }

            // Reused for each shortcut and cleared at the top of the loop, so a candidate that
            // fails the checks leaves nothing behind.
            StringBuilder sbTssbPath = new StringBuilder();
            foreach (var item in listfile)
            {
                sbTssbPath.Clear();
                // The last part is the shortcut name, however deep the desktop lies. For example,
                // C:\Users\Public\Desktop\Name.lnk splits into C:, Users, Public, Desktop and Name.
                if (item.Contains(".lnk") && item.Substring(0, item.LastIndexOf(".")).Trim().Split('\\').Last().Trim() == tssbName) //指定目录的快捷方式
                {
                    //根据快捷获取软链api目录
                    string link = GetPathBylink(item);

                    // The target must exist and contain \tssb.exe in any letter case. For example,
                    // C:\Apps\Tssb\TSSB.exe keeps C:\Apps\Tssb, the text before the first match.
                    if (File.Exists(link) && link.ToLower().Contains(@"\tssb.exe"))
                    {
                        sbTssbPath.Append(link.Substring(0, link.ToLower().IndexOf(@"\tssb.exe")));
                        //判断必须依赖
                        if (File.Exists(sbTssbPath + @"\JSdotnet.db") && File.Exists(sbTssbPath + @"\TSSB.Plugin.dll"))
                            return sbTssbPath.ToString();
                    }
                }
            }

            // No shortcut with a valid target and both dependency files gives an empty string.
            return "";
        }
        /// <summary>
        /// TSSB调取流程
        /// </summary>
        /// <param name="privatePath">私有目录</param>
        /// <returns></returns>
        public bool InternalOpenTSSB(string privatePath)
        {
            // Resolved under the application's base directory, so privatePath is taken as relative
            // to it.
            string privateTSSBPath = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, privatePath), TSSBAppName);
            if (!File.Exists(privateTSSBPath))
            {
                // The message box and log entry appear only when a default handler is set; false
                // is returned either way.
                if (null != ExceptionHandler.Default)
                    ExceptionHandler.Default.ShowMessageBoxAndWriteLog("DDC_EXC_RQJK_TSSB_001", new FileNotFoundException("TSSB.exe没有找到！"));
                return false;
            }
            ProcessStartInfo startInfo = new ProcessStartInfo(privateTSSBPath);
            // The runas verb asks Windows for elevation, so the user may see a UAC prompt.
            startInfo.Verb = "runas";

            try
            {
                // Returns as soon as the process has started, without waiting for it. If the user
                // declines elevation, Process.Start throws and the catch below reports it.
                Process.Start(startInfo);
                return true;
            }
            catch (Exception ex)
            {
                if (null != ExceptionHandler.Default)
                    ExceptionHandler.Default.ShowMessageBoxAndWriteLog("DDC_EXC_RQJK_TSSB_002", ex);
                return false;
            }
        }


        /// <summary>
        /// 查询内部TSSB的版本
        /// </summary>
        /// <param name="privatePath"></param>
        /// <returns></returns>
        public string getVersion(string privatePath)
        {
            try
            {
                // An empty path means no private copy and gives the lowest version, so any online
                // version compares as newer.
                if ("" != privatePath)
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    // With no resolver, external DTDs and entities in the config are not fetched.
                    xmlDocument.XmlResolver = null;
                    // A missing file, a missing configuration or appSettings node, or a matching
                    // entry without a value attribute throws, and the catch turns that into
                    // 0.0.0.0.
                    xmlDocument.Load(privatePath + "/TSSB.exe.config");
                    if (null != xmlDocument)
                    {
                        // 得到根节点
                        XmlElement xe = xmlDocument.DocumentElement;
                        // 得到appSettings的所有子节点
                        XmlNodeList xnl = xmlDocument.SelectSingleNode("configuration").SelectSingleNode("appSettings").ChildNodes;
                        for (var i = 0; i < xnl.Count; i++)
                        {
                            // Returns the value of the first appSettings entry whose key is
                            // Sb_Version; comments and entries without a key are passed over.
                            if (xnl[i].Attributes?["key"] != null && "Sb_Version".Equals(xnl[i].Attributes["key"].Value))
                            {
                                return xnl[i].Attributes["value"].Value;
                            }
                        }
                    }
                }
                else
                {
                    return "0.0.0.0";
                }



            }
            catch (Exception ex)
            {
                // A config that cannot be read counts as no version installed.
                LogHelper.LogError(ex);
                return "0.0.0.0";
            }

            // Reached only when the config loads but has no Sb_Version entry, which gives an empty
            // string rather than 0.0.0.0.
            return "";
        }

        /// <summary>
        /// 获取服务器上指定地区版本信息
        /// </summary>
        /// <param name="searchAreaCode">地区</param>
        /// <returns></returns>
        public string GetOnlineInfo(string searchAreaCode, int type = 0)
        {
            string resultInfo = "";
            try
            {
                // A null or empty area code gives null, unlike the empty string returned for the
                // other failures.
                if (string.IsNullOrEmpty(searchAreaCode))
                {
                    return null;
                }
                AreaVersionInfo areaVersionInfo = new AreaVersionInfo();

                // Wraps the code with fixed text. For example, 3201 becomes 132010000, and the
                // query becomes {"dqdm":"132010000"}.
                searchAreaCode = "1" + searchAreaCode + "0000";

                string queryString = @"{""dqdm"":""" + searchAreaCode + @"""}";

                HttpWebResponse httpResponse = HttpHelpers.CreateGetHttpResponse(FrameworkInfomation.VersionCheckUrl + queryString, 5000, "", null);
                JObject result = JObject.Parse(HttpHelpers.GetResponseString(httpResponse, Encoding.UTF8));
                // A response without xttsYcsbInfo leaves resultInfo empty and returns an empty
                // string.
                if (null != result["xttsYcsbInfo"])
                {
                    areaVersionInfo = JsonConvert.DeserializeObject<AreaVersionInfo>(result["xttsYcsbInfo"].ToString());

                    JObject jNos = new JObject();
                    // Types 1 to 7 each pick one version field; 0 (the default) or any other value
                    // falls through and returns an empty string.
                    if (type == 1)
                    {
                        return areaVersionInfo.hszs_version;
                    }
                    else if (type == 2)
                    {
                        return areaVersionInfo.sbxt_sc_hszs_version;
                    }
                    else if (type == 3)
                    {
                        return areaVersionInfo.sbxt_wm_hszs_version;
                    }
                    else if (type == 4)
                    {
                        return areaVersionInfo.lxsbxtzsb_sc_version;
                    }
                    else if (type == 5)
                    {
                        return areaVersionInfo.lxsbxtzsb_wm_version;
                    }
                    else if (type == 6)
                    {
                        return areaVersionInfo.lxsbxtzsb_sc_showversion;
                    }
                    if (type == 7)
                    {
                        return areaVersionInfo.lxsbxtzsb_wm_showversion;
                    }
                }


                return resultInfo;
            }
            catch (Exception ex)
            {
                // A network, parse or deserialization error is logged and gives an empty string.
                LogHelper.LogError(ex);
                return "";
            }
        }

        /// <summary>
        /// 检测是否更新
        /// false|0:不需要更新
        /// true|1:需要更新
        /// </summary>
        /// <param name="oldVersion"></param>
        /// <param name="newVersion"></param>
        /// <returns></returns>
        public bool isUpdate(string oldVersion, string newVersion)
        {
            // Both strings must parse as Version, or this throws. An empty string, which
            // getVersion and GetOnlineInfo can return, throws too.
            Version oldv = new Version(oldVersion);
            Version newv = new Version(newVersion);
            // Compares each part as a number, so 1.2.10 is newer than 1.2.9. A missing part counts
            // as lower, so 1.2.0 is newer than 1.2.
            if (newv > oldv)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 检测是否更新
        /// false|0:不需要更新
        /// true|1:需要更新
        /// </summary>
        /// <param name="oldVersion"></param>
        /// <param name="newVersion"></param>
        /// <returns></returns>
        public bool isSbxtUpdate(string tssbpath, string oldVersion, string newVersion)
        {
            // Both versions are parsed before the marker check, so a malformed string throws even
            // when the marker file exists.
            Version oldv = new Version(oldVersion);
            Version newv = new Version(newVersion);

            // A marker file such as C:\T\v2.0.1.xml for tssbpath C:\T and newVersion 2.0.1 means
            // that version needs no update, whatever the comparison would say.
            if (File.Exists(tssbpath + @"\v" + newVersion + ".xml"))
            {
                return false;
            }

            if (newv > oldv)
            {
                return true;
            }
            return false;
        }

    }
}

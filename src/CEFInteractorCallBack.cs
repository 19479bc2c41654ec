/*
 * Connects a CefSharp-hosted page to the desktop host. Pages call the public methods, and most
 * requests go through interactive as a numeric type plus a JSON string map; most replies are JSON
 * strings with a "code" field. Work on WPF windows is sent to the application dispatcher, while
 * file, registry, database and network work mostly runs on the calling thread. Child browser
 * windows are kept in a dictionary keyed by a caller-supplied guid, so a repeat open request
 * reuses the existing window. Notification popups sit in static lists that GetTopFrom and
 * GetTopFroms scan to stack each new popup above the open ones.
 */
using CefSharp;
using IxteRix.CEF;
using IxteRix.Common;
using IxteRix.Custom;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using Window = System.Windows.Window;

namespace IxteRix
{
    /// <summary>
    /// One instance serves the browser in the given window. The window fields and the child
    /// dictionary belong to that instance, while the notification lists are shared by all
    /// instances.
    /// </summary>
    public class CEFInteractorCallBack
    {
        public static readonly object lockObject = new object();
        /// <summary>
        /// The window that hosts the browser; ExitRq closes it unless it is the application's main
        /// window.
        /// </summary>
        private readonly Window window;
        /// <summary>
        /// Each of these fields holds the last window of its kind that was opened. The show methods
        /// create a new one only when the field is null or the previous window is no longer loaded,
        /// so repeated requests don't stack duplicates.
        /// </summary>
        private CustomerServiceWindow customerServiceWindow;
        private MessageWindow messageWindow;
        private UpdateInfoWindow updateInfoWindow;
        private UpdateWindow installWindow;

        /// <summary>
        /// Maps a guid to its open child browser window. Entries are added when a window is created
        /// and removed by that window's Closed handler, so a key present here refers to a window
        /// that has not yet closed.
        /// </summary>
        private readonly Dictionary<string, CEFWindow> cEFChildren = new Dictionary<string, CEFWindow>();

        public CEFInteractorCallBack(Window window)
        {
            this.window = window;
        }

        /// <summary>
        /// Opens the URL with the shell's default handler only when it parses as an absolute http
        /// or https address. Anything else, including null, relative paths or file URLs, is
        /// silently ignored.
        /// </summary>
        public void OpenHtml(string url)
        {
            Uri uri;
            if (!string.IsNullOrEmpty(url)
                && Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(uri.AbsoluteUri);
            }
        }

        /// <summary>
        /// Returns at once. The close runs from a pool task that posts to the UI thread, and any
        /// exception from the dispatcher or from Close is swallowed, so the page gets no error
        /// back.
        /// </summary>
        public void ExitRq()
        {
            Task.Factory.StartNew(() =>
             {
                 try
                 {
                     Application.Current.Dispatcher.Invoke((Action)(() =>
                     {
                         // Closing the main window would end the application, so only secondary
                         // browser windows close themselves.
                         if (window != Application.Current.MainWindow)
                         {
                             window.Close();
                         }
                     }));
                 }
                 catch
                 {
                 }
             });
        }

        public void OpenRq(string url, string guid)
        {
            CreateOrActivateCEFWindow(url, guid, string.Empty, false);
        }

        public void OpenRqWithPost(string url, string postData, string guid)
        {
            CreateOrActivateCEFWindow(url, guid, postData, false);
        }

        /// <summary>
        /// If the guid is non-empty and already registered, the existing window is maximized and
        /// activated instead of opening a second one. Otherwise a new window is created on the UI
        /// thread, registered when a guid was given, shown, and then sent a POST if postData is
        /// non-empty. An empty guid always creates an untracked window.
        /// </summary>
        private void CreateOrActivateCEFWindow(string url, string guid, string postData, bool isRefresh)
        {
            if (!string.IsNullOrEmpty(guid) && cEFChildren.ContainsKey(guid))
            {
                CEFWindow cEFWindow = cEFChildren[guid];
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    if (cEFWindow.WindowState != WindowState.Maximized)
                    {
                        cEFWindow.WindowState = WindowState.Maximized;
                    }

                    // On refresh, an unchanged address reloads the page and a different one
                    // navigates to it.
                    if (isRefresh)
                    {
                        if (cEFWindow.cef.Address == url)
                        {
                            cEFWindow.cef.WebBrowser.Reload();
                        }
                        else
                        {
                            cEFWindow.cef.Address = url;
                        }
                    }
                    cEFWindow.Activate();
                }));
            }
            else
            {
                // postData is handed to the dispatcher as the delegate argument and arrives as
                // data.
                Application.Current.Dispatcher.Invoke((Action<String>)(data =>
                {
                    CEFWindow cEFWindow = new CEFWindow(url);
                    if (!string.IsNullOrEmpty(guid))
                    {
                        cEFWindow.Tag = guid;
                        // The key is read back from Tag rather than from guid, so the handler
                        // removes exactly the entry this window was stored under.
                        cEFWindow.Closed += (sender, e) =>
                        {
                            string key = ((CEFWindow)sender).Tag.ToString();
                            if (cEFChildren.ContainsKey(key))
                            {
                                cEFChildren.Remove(key);
                            }
                        };
                        cEFChildren.Add(guid, cEFWindow);
                    }
                    // The POST is issued only after Show, and it targets the same url the window
                    // was constructed with.
                    cEFWindow.Show();

                    if (!string.IsNullOrEmpty(data))
                    {
                        cEFWindow.cef.LoadPOSTRequest(url, data);
                    }
                }), postData);
            }
        }

        /// <summary>
        /// Finds the first open window whose exact type is MainWindow. If it hosts a UCCEFBrowser,
        /// this optionally sets the address, then shows, maximizes and activates the window and
        /// sends a POST when postData is non-empty. Nothing happens when either lookup fails.
        /// </summary>
        private void ActivateMainWindow(string url, string postData, bool isRefresh)
        {
            Application.Current.Dispatcher.Invoke((Action<String>)(data =>
            {
                MainWindow mainWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(i => i.GetType() == typeof(MainWindow)) as MainWindow;
                if (mainWindow != null)
                {
                    CEF.UCCEFBrowser cEFBrowser = mainWindow.cefcontent.Content as CEF.UCCEFBrowser;
                    if (cEFBrowser != null)
                    {
                        if (isRefresh)
                        {
                            cEFBrowser.Address = url;
                        }
                        mainWindow.Show();
                        mainWindow.WindowState = WindowState.Maximized;
                        mainWindow.Activate();

                        if (!string.IsNullOrEmpty(data))
                        {
                            cEFBrowser.LoadPOSTRequest(url, data);
                        }
                    }
                }
            }), postData);
        }

        /// <summary>
        /// Expects JSON with path, proCode and finalNum. The helper DLL path next to the executable
        /// is passed by reference to the decrypt routine, and that routine's result string is
        /// returned unchanged. On an exception inside the try, the reply is code 0 with the message
        /// and the path as it stood after the call, both escaped through JsonConvert.ToString.
        /// </summary>
        public string BGDDecrypt(string acceptMsg)
        {
            // Parsing sits outside the try, so malformed input throws to the caller instead of
            // producing the code 0 reply.
            JObject inputObj = JObject.Parse(acceptMsg);
            string path = AppDomain.CurrentDomain.BaseDirectory;
            path = path + @"JsHelper.dll";
            try
            {
                string Result = CommonTypeAndFunctions.BGDDecrypt(ref path, (string)inputObj["path"], (string)inputObj["proCode"], (string)inputObj["finalNum"]);
                return Result;
            }
            catch (Exception e)
            {
                return "{\"code\":\"0\",\"Msg\":" + JsonConvert.ToString(e.Message) + ",\"path\":" + JsonConvert.ToString(path) + "}";
            }
        }

        /// <summary>
        /// Looks up the app id and secret stored for this installation's registry guid and trades
        /// them for a token with a GET to the configured TOKENURL, returning the response body
        /// unchanged. The reply is an empty string when the lookup gives anything other than
        /// exactly one row, code 1000 when either credential is blank, and code 0 with the message
        /// on any exception.
        /// </summary>
        public string GetToken()
        {
            try
            {
                String key = CommonTypeAndFunctions.GetRegGuid();
                DataTable dt = null;
                // Single quotes in the key are doubled before it goes into the SQL literal, and a
                // null key becomes an empty string.
                DataBaseHelper.ExMasterSql("SELECT TOP 1 * FROM T_SBCXGZ WHERE GUID='" + (key ?? "").Replace("'", "''") + "'", out dt);
                if (dt.Rows.Count == 1)
                {
                    DataRow drr = dt.Rows[0];
                    string appid = drr["APPID"].ToString();
                    string secret = drr["SECRET"].ToString();
                    if (string.IsNullOrEmpty(appid) || string.IsNullOrEmpty(secret))
                    {
                        return "{\"code\":\"1000\",\"Msg\":\"请先在数据还原窗口配置申报查询所需的appSercet秘钥\"}";
                    }

                    // appid and secret are added to the query string unchanged.
                    WebRequest request = WebRequest.Create(CommonTypeAndFunctions.config("TOKENURL") + "?grant_type=credential&appid=" + appid + "&secret=" + secret);
                    request.Method = "GET";
                    request.ContentType = "application/json";
                    request.ContentLength = 0;
                    String html = String.Empty;
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                    using (Stream stream = response.GetResponseStream())
                    {
                        // The body is decoded with Encoding.Default rather than with a charset
                        // taken from the response headers.
                        StreamReader sr = new StreamReader(stream, Encoding.Default);
                        html = sr.ReadToEnd();
                        sr.Close();
                        stream.Close();
                    }

                    response.Close();
                    return html;
                }
                return "";
            }
            catch (Exception e)
            {
                return "{\"code\":\"0\",\"Msg\":" + JsonConvert.ToString(e.Message) + "}";
            }
        }

        /// <summary>
        /// Sends a page request to one handler chosen by its numeric type; the JSON must be a flat
        /// object of string values. Types 1, 4, 5, 6, 10 and 17 return their handler's text, and a
        /// failed type 11 returns its error. Every other case, including unknown types and a null
        /// json (which does nothing), returns {"code":"1"}. Handlers that index a missing key throw
        /// KeyNotFoundException, which nothing here catches.
        /// </summary>
        public string interactive(int type, string json)
        {
            Dictionary<string, string> dicRequest = null;
            if (json != null)
            {
                dicRequest = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);

                if (type == 1)
                {
                    return getSbxtVersion(dicRequest);
                }
                else if (type == 2)
                {
                    openTssb(dicRequest);
                }
                else if (type == 3)
                {
                    updateSBXT(dicRequest);
                }
                else if (type == 4)
                {
                    return getSBXTUrl(dicRequest);
                }
                else if (type == 5)
                {
                    return getSysVersion();
                }
                else if (type == 6)
                {
                    return getSysIsUpdate();
                }
                else if (type == 7)
                {
                    isRead(dicRequest);
                }
                else if (type == 8)
                {
                    changeread();
                }
                else if (type == 9)
                {
                    showCustomerServiceWindow(dicRequest);
                }
                else if (type == 10)
                {
                    return getXML();
                }
                else if (type == 11)
                {
                    // updateXml returns an empty string on success, so only an error reply
                    // replaces the default code 1.
                    string saved = updateXml(dicRequest);
                    if (saved != "")
                    {
                        return saved;
                    }
                }
                else if (type == 12)
                {
                    showMessageWindow();
                }
                else if (type == 13)
                {
                    installNewSBXT(dicRequest);
                }
                else if (type == 14)
                {
                    setloginToken(dicRequest);
                }
                else if (type == 15)
                {
                    setregisterToken(dicRequest);
                }
                else if (type == 16)
                {
                    Remote();
                }
                else if (type == 17)
                {
                    return getauthToken();
                }
                else if (type == 18)
                {
                    clearauthToken();
                }
            }

            string msg = "{\"code\":\"1\"}";
            return msg;
        }

        static int notificationCount = 0;
        /// <summary>
        /// Single popups that are currently open; GetTopFrom reads their positions and
        /// Dialog_Closed removes each one when it closes.
        /// </summary>
        public static List<Notification> _dialog = new List<Notification>();


        static int notificationsCount = 0;
        /// <summary>
        /// Open multi-popups, kept the same way for GetTopFroms and Dialogs_Closed.
        /// </summary>
        public static List<Notifications> _dialogs = new List<Notifications>();

        /// <summary>
        /// 弹出消息
        /// </summary>
        /// <param name="type"></param>
        /// <param name="dicRequest"></param>
        /// <returns></returns>
        public string smsPush(int type, string dicRequest)
        {
            // Type 1 expects a flat object whose title and url become one popup. Type 2 expects
            // num plus a data array and shows the first num entries as multi-popups. An empty
            // object shows nothing, and the reply is code 1 unless parsing throws.
            if (dicRequest != null)
            {
                if (type == 1)
                {
                    JObject dataJson = JObject.Parse(dicRequest);
                    if (dataJson.Count > 0)
                    {
                        Push_Notification(JsonConvert.DeserializeObject<Dictionary<string, string>>(dicRequest));
                    }
                }
                else if (type == 2)
                {
                    JObject dataJson = JObject.Parse(dicRequest);
                    if (dataJson.Count > 0)
                    {
                        // The loop count comes from num in the payload rather than from the array
                        // length. With num 3 and two data entries, two popups appear and then the
                        // indexer throws.
                        int num = System.Convert.ToInt32(dataJson["num"].ToString());
                        for (int m = 0; m < num; m++)
                        {
                            Push_Notifications(dataJson["data"][m].ToString());
                        }
                    }
                }
            }

            string msg = "{\"code\":\"1\"}";
            return msg;
        }

        /// <summary>
        /// For the two programs named in scN and wmN, reports an update flag and version strings. A
        /// ver of "1" selects the offline pair and online info slots 4 to 7; any other value
        /// selects the other pair and slots 2 and 3. A flag is "1" when isSbxtUpdate reports an
        /// update, "0" when it does not, and "2" when the program isn't found.
        /// </summary>
        private string getSbxtVersion(Dictionary<string, string> dicResult)
        {
            string ver = dicResult["ver"];
            string areacode = dicResult["areaCode"];
            string scN = "";
            string wmN = "";
            string scPath = "";
            string wmPath = "";
            string scVersion = "0.0.0.0";
            string wmVersion = "0.0.0.0";
            string scNewVersion = "";
            string wmNewVersion = "";
            Tssb tssb = new Tssb();
            JObject jResult = new JObject();
            JObject jResults = new JObject();

            if (ver == "1")
            {
                scN = "生产企业离线出口退税申报软件";
                wmN = "外贸企业离线出口退税申报软件";
                scPath = tssb.GetTssbPath(scN);
                wmPath = tssb.GetTssbPath(wmN);
                if (scPath != "")
                {
                    scVersion = tssb.getVersion(scPath);
                }
                if (wmPath != "")
                {
                    wmVersion = tssb.getVersion(wmPath);
                }
                scNewVersion = tssb.GetOnlineInfo(areacode, 4);
                wmNewVersion = tssb.GetOnlineInfo(areacode, 5);
                string lxsbxt_sc_showversion = tssb.GetOnlineInfo(areacode, 6);
                string lxsbxt_wm_showversion = tssb.GetOnlineInfo(areacode, 7);
                if (scVersion != "0.0.0.0")
                {
                    if (tssb.isSbxtUpdate(scPath, scVersion, scNewVersion))
                    {
                        jResults["scIsUpdate"] = "1";
                    }
                    else
                    {
                        jResults["scIsUpdate"] = "0";
                    }
                    // In this branch the reported current and new versions are both set to the
                    // same lxsbxt_*_showversion config value, whether or not the program is
                    // installed.
                    scVersion = CommonTypeAndFunctions.config("lxsbxt_sc_showversion");
                    lxsbxt_sc_showversion = CommonTypeAndFunctions.config("lxsbxt_sc_showversion");
                }
                else
                {
                    jResults["scIsUpdate"] = "2";
                    scVersion = CommonTypeAndFunctions.config("lxsbxt_sc_showversion");
                    lxsbxt_sc_showversion = CommonTypeAndFunctions.config("lxsbxt_sc_showversion");
                }
                if (wmVersion != "0.0.0.0")
                {
                    if (tssb.isSbxtUpdate(wmPath, wmVersion, wmNewVersion))
                    {
                        jResults["wmIsUpdate"] = "1";
                    }
                    else
                    {
                        jResults["wmIsUpdate"] = "0";
                    }
                    wmVersion = CommonTypeAndFunctions.config("lxsbxt_wm_showversion");
                    lxsbxt_wm_showversion = CommonTypeAndFunctions.config("lxsbxt_wm_showversion");
                }
                else
                {
                    jResults["wmIsUpdate"] = "2";
                    wmVersion = CommonTypeAndFunctions.config("lxsbxt_wm_showversion");
                    lxsbxt_wm_showversion = CommonTypeAndFunctions.config("lxsbxt_wm_showversion");
                }
                jResults["scN"] = scN;
                jResults["wmN"] = wmN;
                jResults["scVersion"] = scVersion;
                jResults["wmVersion"] = wmVersion;
                jResults["scNewVersion"] = lxsbxt_sc_showversion;
                jResults["wmNewVersion"] = lxsbxt_wm_showversion;
            }
            else
            {
                scN = "生产企业出口退税申报系统";
                wmN = "外贸企业出口退税申报系统";
                scPath = tssb.GetTssbPath(scN);
                wmPath = tssb.GetTssbPath(wmN);
                if (scPath != "")
                {
                    scVersion = tssb.getVersion(scPath);
                }
                if (wmPath != "")
                {
                    wmVersion = tssb.getVersion(wmPath);
                }
                scNewVersion = tssb.GetOnlineInfo(areacode, 2);
                wmNewVersion = tssb.GetOnlineInfo(areacode, 3);
                // This branch decides on the install path instead of the version. When the program
                // is installed, the versions read from disk and from online info are reported
                // unchanged.
                if (scPath != "")
                {
                    if (tssb.isSbxtUpdate(scPath, scVersion, scNewVersion))
                    {
                        jResults["scIsUpdate"] = "1";
                    }
                    else
                    {
                        jResults["scIsUpdate"] = "0";
                    }
                }
                else
                {
                    // When the program isn't installed, both reported versions fall back to the
                    // sbxt_*_version config value.
                    jResults["scIsUpdate"] = "2";
                    scVersion = CommonTypeAndFunctions.config("sbxt_sc_version");
                    scNewVersion = CommonTypeAndFunctions.config("sbxt_sc_version");
                }
                if (wmPath != "")
                {
                    if (tssb.isSbxtUpdate(wmPath, wmVersion, wmNewVersion))
                    {
                        jResults["wmIsUpdate"] = "1";
                    }
                    else
                    {
                        jResults["wmIsUpdate"] = "0";
                    }
                }
                else
                {
                    jResults["wmIsUpdate"] = "2";
                    wmVersion = CommonTypeAndFunctions.config("sbxt_wm_version");
                    wmNewVersion = CommonTypeAndFunctions.config("sbxt_wm_version");
                }
                jResults["scN"] = scN;
                jResults["wmN"] = wmN;
                jResults["scVersion"] = scVersion;
                jResults["wmVersion"] = wmVersion;
                jResults["scNewVersion"] = scNewVersion;
                jResults["wmNewVersion"] = wmNewVersion;
            }
            string Result;
            // Reply shape: {"code":1,"res":{scN, wmN, scVersion, wmVersion, scNewVersion,
            // wmNewVersion, scIsUpdate, wmIsUpdate}}.
            jResult["code"] = 1;
            jResult["res"] = jResults;
            Result = jResult.ToString();
            return Result;
        }

        /// <summary>
        /// Picks one of the four program names from ver ("1" or other) and type ("1" for the first
        /// of each pair, anything else for the second), then launches it through Tssb. An empty
        /// path from GetTssbPath is passed on unchanged.
        /// </summary>
        private void openTssb(Dictionary<string, string> dicResult)
        {
            string type = dicResult["type"];
            string ver = dicResult["ver"];
            Tssb tssb = new Tssb();
            string tssbPath = "";
            if (ver == "1")
            {
                if ("1".Equals(type))
                {
                    tssbPath = tssb.GetTssbPath("生产企业离线出口退税申报软件");
                }
                else
                {
                    tssbPath = tssb.GetTssbPath("外贸企业离线出口退税申报软件");
                }
            }
            else
            {
                if ("1".Equals(type))
                {
                    tssbPath = tssb.GetTssbPath("生产企业出口退税申报系统");
                }
                else
                {
                    tssbPath = tssb.GetTssbPath("外贸企业出口退税申报系统");
                }
            }
            tssb.InternalOpenTSSB(tssbPath);
        }

        /// <summary>
        /// All three keys are read before switching to the UI thread, so a missing key throws
        /// before any window is touched.
        /// </summary>
        private void updateSBXT(Dictionary<string, string> dicResult)
        {
            string type = dicResult["type"];
            string ver = dicResult["ver"];
            string areacode = dicResult["areaCode"];
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                if (updateInfoWindow == null || !updateInfoWindow.IsLoaded)
                {
                    updateInfoWindow = new UpdateInfoWindow(type, ver, areacode);
                    updateInfoWindow.Show();
                }
            }));
        }

        private void installNewSBXT(Dictionary<string, string> dicResult)
        {
            string type = dicResult["type"];
            string ver = dicResult["ver"];
            string areacode = dicResult["areaCode"];
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                if (installWindow == null || !installWindow.IsLoaded)
                {
                    installWindow = new UpdateWindow(type, ver, areacode);
                    installWindow.Show();
                }
            }));
        }

        /// <summary>
        /// Unlike getSbxtVersion and openTssb, this ignores ver and looks up only the non-offline
        /// pair. The reply is the bare path string, not JSON.
        /// </summary>
        private string getSBXTUrl(Dictionary<string, string> dicResult)
        {
            string type = dicResult["type"];
            Tssb tssb = new Tssb();
            string tssbPath = "";
            if ("1".Equals(type))
            {
                tssbPath = tssb.GetTssbPath("生产企业出口退税申报系统");
            }
            else
            {
                tssbPath = tssb.GetTssbPath("外贸企业出口退税申报系统");
            }
            return tssbPath;
        }

        /// <summary>
        /// Both version replies read static FrameworkInfomation values and wrap them as
        /// {"code":1,"res":{...}}.
        /// </summary>
        public string getSysVersion()
        {
            JObject jResult = new JObject();
            JObject jResults = new JObject();
            jResults["version"] = FrameworkInfomation.SysVersion;
            jResult["code"] = 1;
            jResult["res"] = jResults;
            return jResult.ToString();
        }

        public string getSysIsUpdate()
        {
            JObject jResult = new JObject();
            JObject jResults = new JObject();
            jResults["isUpdate"] = FrameworkInfomation.SysIsUpdate;
            jResults["version"] = FrameworkInfomation.SysNewVersion;
            jResult["code"] = 1;
            jResult["res"] = jResults;
            return jResult.ToString();
        }

        /// <summary>
        /// "1" shows the main window's read indicator and any other value hides it. The cast
        /// assumes Application.Current.MainWindow is a MainWindow and throws otherwise.
        /// </summary>
        private void isRead(Dictionary<string, string> dicResult)
        {
            string isRead = dicResult["isRead"];
            if ("1".Equals(isRead))
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    ((MainWindow)Application.Current.MainWindow).isRead(Visibility.Visible);
                }));
            }
            else
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    ((MainWindow)Application.Current.MainWindow).isRead(Visibility.Hidden);
                }));
            }
        }

        /// <summary>
        /// Hides the same indicator unconditionally, matching isRead with a value other than "1".
        /// </summary>
        private void changeread()
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                ((MainWindow)Application.Current.MainWindow).isRead(Visibility.Hidden);
            }));
        }

        private void showCustomerServiceWindow(Dictionary<string, string> dicResult)
        {
            string url = dicResult["url"];
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                if (customerServiceWindow == null || !customerServiceWindow.IsLoaded)
                {
                    customerServiceWindow = new CustomerServiceWindow(url);
                    customerServiceWindow.Show();
                }
            }));
        }

        private void showMessageWindow()
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                if (messageWindow == null || !messageWindow.IsLoaded)
                {
                    messageWindow = new MessageWindow();
                    messageWindow.Show();
                }
            }));
        }

        /// <summary>
        /// Writes status into configuration/setup/&lt;key&gt;/value of config.xml in the base
        /// directory and saves the whole file. For the startUp key it also adds the autostart entry
        /// ("1") or removes it (any other status). Returns "" on success. A missing file, an
        /// unknown key (a null node along the path) or a registry failure is logged and returned as
        /// code 0 with the message.
        /// </summary>
        public string updateXml(Dictionary<string, string> dicResult)
        {
            try
            {
                string key = dicResult["key"];
                string status = dicResult["status"];
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(AppDomain.CurrentDomain.BaseDirectory + "config.xml");
                xmlDoc.SelectSingleNode("configuration").SelectSingleNode("setup").SelectSingleNode(key).SelectSingleNode("value").InnerText = status;
                xmlDoc.Save(AppDomain.CurrentDomain.BaseDirectory + "config.xml");
                // The XML is saved before the registry change, so a failed registry write still
                // leaves the new value in config.xml.
                if ("startUp".Equals(key))
                {
                    if ("1".Equals(status))
                    {
                        SelfStart();
                    }
                    else
                    {
                        unSelfStart();
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                return "{\"code\":\"0\",\"Msg\":" + JsonConvert.ToString(ex.Message) + "}";
            }
        }

        /// <summary>
        /// Flattens every child of configuration/setup into a name-to-value entry; for example,
        /// &lt;startUp&gt;&lt;value&gt;1&lt;/value&gt;&lt;/startUp&gt; becomes "startUp":"1". Any
        /// failure, including a child without a value node, yields an empty string.
        /// </summary>
        public string getXML()
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(AppDomain.CurrentDomain.BaseDirectory + "config.xml");
                XmlNodeList xl = xmlDoc.SelectSingleNode("configuration").SelectSingleNode("setup").ChildNodes;
                JObject jResults = new JObject();
                for (int i = 0; i < xl.Count; i++)
                {
                    jResults[xl[i].Name] = xl[i].SelectSingleNode("value").InnerText;
                }

                JObject jResult = new JObject();
                jResult["code"] = 1;
                jResult["res"] = jResults;
                return jResult.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Registers IxteRix.exe from the base directory under the machine-wide Run key, using the
        /// file name as the value name, so Windows starts it at logon. Nothing happens if the file
        /// isn't there. Writing under HKEY_LOCAL_MACHINE needs rights the process may lack, and the
        /// resulting exception is not caught here.
        /// </summary>
        public void SelfStart()
        {
            string executablePath = AppDomain.CurrentDomain.BaseDirectory + "IxteRix.exe";
            if (!File.Exists(executablePath))
            {
                return;
            }
            // Takes the text after the last backslash, so the value name is "IxteRix.exe".
            string keyName = executablePath.Substring(executablePath.LastIndexOf("\\") + 1);
            RegistryKey R_local = Registry.LocalMachine;
            RegistryKey R_run = R_local.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
            if (R_run == null)
            {
                R_run = R_local.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
            }
            R_run.SetValue(keyName, executablePath);
            R_run.Close();
        }

        /// <summary>
        /// Mirrors SelfStart by removing the same Run value. Passing false to DeleteValue makes a
        /// missing value a no-op.
        /// </summary>
        public void unSelfStart()
        {
            string executablePath = AppDomain.CurrentDomain.BaseDirectory + "IxteRix.exe";
            if (!File.Exists(executablePath))
            {
                return;
            }
            string keyName = executablePath.Substring(executablePath.LastIndexOf("\\") + 1);
            RegistryKey R_local = Registry.LocalMachine;
            RegistryKey R_run = R_local.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
            if (R_run == null)
            {
                R_run = R_local.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
            }
            R_run.DeleteValue(keyName, false);
            R_run.Close();
        }

        /// <summary>
        /// Hands the message to CommonTypeAndFunctions.SignWithP7 and returns its result unchanged.
        /// </summary>
        public string Sign(string acceptMsg)
        {
            return CommonTypeAndFunctions.SignWithP7(acceptMsg);
        }

        /// <summary>
        /// Expects JSON with Path, dllPath and FILEPATH. The download runs on a dedicated thread,
        /// but Join blocks until that thread finishes, so the caller waits for the whole download.
        /// A missing key makes ToString throw NullReferenceException before the thread starts.
        /// </summary>
        public void BGDDownload(string acceptMsg)
        {
            JObject jo = JObject.Parse(acceptMsg);
            string path = jo["Path"].ToString();
            string dll = jo["dllPath"].ToString();
            string json = jo["FILEPATH"].ToString();
            Thread thread = new Thread(StartDownLoadBgdAction);
            thread.Start(new object[] { path, dll, json });
            thread.Join();
            thread.Interrupt();
            thread.Abort();

        }
        /// <summary>
        /// Unpacks the three strings in the order BGDDownload packed them.
        /// </summary>
        private void StartDownLoadBgdAction(object obj)
        {
            object[] o = (object[])obj;
            string path = o[0].ToString();
            string dll = o[1].ToString();
            string param = o[2].ToString();
            StringBuilder log = new StringBuilder();
            CommonTypeAndFunctions.DownLoadBGD(ref path, ref dll, ref param, ref log);
        }

        /// <summary>
        /// OpenTSSB passes two empty strings and true, while SendToken passes its message as the
        /// first argument and false.
        /// </summary>
        public void OpenTSSB(string acceptMsg)
        {
            CommonTypeAndFunctions.TssbStart("", "", true);
        }

        public void SendToken(string acceptMsg)
        {
            CommonTypeAndFunctions.TssbStart(acceptMsg, "", false);
        }

        /// <summary>
        /// Path is passed by reference, but only the returned string reaches the caller.
        /// </summary>
        public string GetOldTssbData(string Path)
        {
            return CommonTypeAndFunctions.GetOldTssbData(ref Path);
        }

        /// <summary>
        /// Saves the new access token to authToken.txt in the app data directory, replacing any
        /// earlier file. It then passes the request map to checkuserToken, loads AppGuid.txt into
        /// FrameworkInfomation.AppGuid, and pushes a login event carrying that guid, the user, area
        /// and version, with both tokens attached. Only accessToken is stored; accessTokenOld is
        /// used just for the push.
        /// </summary>
        private void setloginToken(Dictionary<string, string> dicResult)
        {
            string accessToken = dicResult["accessToken"];
            string accessTokenOld = dicResult["accessTokenOld"];
            Dictionary<string, string> Token = new Dictionary<string, string>();
            Token.Add("accessToken", accessToken);
            Token.Add("accessTokenOld", accessTokenOld);
            string AppDataPath = AliOss.GetDir(FrameworkInfomation.AppBases+ @"\" + FrameworkInfomation.appPath);
            // FileMode.Create truncates an existing file, and the text is encoded with
            // Encoding.Default before getauthToken reads it back.
            FileStream fs = new FileStream(AppDataPath + @"\authToken.txt", FileMode.Create, FileAccess.Write);
            byte[] bytes = Encoding.Default.GetBytes(accessToken);
            fs.Write(bytes, 0, bytes.Length);
            fs.Flush();
            fs.Close();

            CommonTypeAndFunctions.checkuserToken(dicResult);
            string appGuid = FrameworkInfomation.AppGuid = CommonTypeAndFunctions.readfile(AppDataPath + @"\AppGuid.txt");
            CommonTypeAndFunctions.PushLogs(JsonConvert.SerializeObject(new Dictionary<string, string>() { { "sjMc", "登录" }, { "appGuid", appGuid }, { "userId", FrameworkInfomation.yhuuid }, { "xzqhszDm", FrameworkInfomation.areaCode }, { "appVersion", FrameworkInfomation.SysVersion }, { "note", "" } }), Token);
        }

        /// <summary>
        /// Same sequence as setloginToken, differing only in the event name recorded in the pushed
        /// log.
        /// </summary>
        private void setregisterToken(Dictionary<string, string> dicResult)
        {
            string accessToken = dicResult["accessToken"];
            string accessTokenOld = dicResult["accessTokenOld"];
            Dictionary<string, string> Token = new Dictionary<string, string>();
            Token.Add("accessToken", accessToken);
            Token.Add("accessTokenOld", accessTokenOld);
            string AppDataPath = AliOss.GetDir(FrameworkInfomation.AppBases + @"\" + FrameworkInfomation.appPath);
            FileStream fs = new FileStream(AppDataPath + @"\authToken.txt", FileMode.Create, FileAccess.Write);
            byte[] bytes = Encoding.Default.GetBytes(accessToken);
            fs.Write(bytes, 0, bytes.Length);
            fs.Flush();
            fs.Close();

            CommonTypeAndFunctions.checkuserToken(dicResult);
            string appGuid = FrameworkInfomation.AppGuid = CommonTypeAndFunctions.readfile(AppDataPath + @"\AppGuid.txt");
            CommonTypeAndFunctions.PushLogs(JsonConvert.SerializeObject(new Dictionary<string, string>() { { "sjMc", "注册" }, { "appGuid", appGuid }, { "userId", FrameworkInfomation.yhuuid }, { "xzqhszDm", FrameworkInfomation.areaCode }, { "appVersion", FrameworkInfomation.SysVersion }, { "note", "" } }), Token);
        }

        /// <summary>
        /// Launches the executable bundled in the Plugins folder under the base directory. If the
        /// file is missing, Process.Start throws to interactive's caller.
        /// </summary>
        private void Remote()
        {
            Process.Start(new ProcessStartInfo(AppDomain.CurrentDomain.BaseDirectory + "Plugins\\ToDesk_Lite.exe"));
        }

        /// <summary>
        /// Returns code 1 with the file's contents as both accessToken and accessTokenOld. Returns
        /// code 0 with no res when authToken.txt doesn't exist, for example after clearauthToken.
        /// </summary>
        private string getauthToken()
        {
            string AppDataPath = AliOss.GetDir(FrameworkInfomation.AppBases + @"\" + FrameworkInfomation.appPath);
            string authTokenpath = AppDataPath + @"\authToken.txt";

            JObject jResult = new JObject();
            JObject jResults = new JObject();
            if (File.Exists(authTokenpath))
            {
                string authToken = CommonTypeAndFunctions.readfile(authTokenpath);
                jResults["accessToken"] = authToken;
                jResults["accessTokenOld"] = authToken;

                jResult["code"] = 1;
                jResult["res"] = jResults;
            }
            else
            {
                jResult["code"] = 0;
            }

            return jResult.ToString();
        }

        /// <summary>
        /// Deletes the stored token, so the next getauthToken reports code 0.
        /// </summary>
        private void clearauthToken()
        {
            string AppDataPath = AliOss.GetDir(FrameworkInfomation.AppBases + @"\" + FrameworkInfomation.appPath);
            string authTokenpath = AppDataPath + @"\authToken.txt";
            if (File.Exists(authTokenpath))
            {
                File.Delete(authTokenpath);
            }
        }

        /// <summary>
        /// Builds and shows one popup on the UI thread and adds it to _dialog. Any exception,
        /// including a missing title or url key, propagates out of Invoke and is swallowed here, so
        /// the page still gets code 1.
        /// </summary>
        private static void Push_Notification(Dictionary<string, string> dicResult)
        {
            try
            {
                notificationCount++;
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    CommonTypeAndFunctions.NotifyData data = new CommonTypeAndFunctions.NotifyData();
                    data.smsTitle = dicResult["title"];
                    data.smsUrl = dicResult["url"];

                    Notification dialog = new Notification();
                    // Closed is hooked before Show, so the popup leaves the list and frees its
                    // slot however it is closed.
                    dialog.Closed += new EventHandler(Dialog_Closed);
                    // The slot is computed before the popup joins _dialog, so it never collides
                    // with its own position.
                    dialog.TopFrom = GetTopFrom();
                    dialog.DataContext = data;
                    dialog.Show();
                    _dialog.Add(dialog);
                }));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Works like Push_Notification for the multi-popup kind, using GetTopFroms and _dialogs.
        /// Malformed JSON or a missing title or url is swallowed as well.
        /// </summary>
        private static void Push_Notifications(string dicResult)
        {
            try
            {
                notificationsCount++;
                JObject dataJson = JObject.Parse(dicResult);
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    CommonTypeAndFunctions.NotifyData data = new CommonTypeAndFunctions.NotifyData();
                    data.smsTitle = dataJson["title"].ToString();
                    data.smsUrl = dataJson["url"].ToString();

                    Notifications dialog = new Notifications();
                    dialog.Closed += new EventHandler(Dialogs_Closed);
                    dialog.topFroms = GetTopFroms();
                    dialog.DataContext = data;
                    dialog.Show();
                    _dialogs.Add(dialog);
                }));
            }
            catch
            {
            }
        }

        private static void Dialog_Closed(object sender, EventArgs e)
        {
            Notification dialog = sender as Notification;
            _dialog.Remove(dialog);
        }

        private static void Dialogs_Closed(object sender, EventArgs e)
        {
            Notifications dialog = sender as Notifications;
            _dialogs.Remove(dialog);
        }

        /// <summary>
        /// Starts 10 units above the work-area bottom and steps up 195 per slot until no open popup
        /// uses that position. For example, with Bottom 1040 and popups open at 1030 and 835, the
        /// next one gets 640. Only exact matches count, so a gap left by a closed popup is reused
        /// first. Reaching 0 or less restarts at the bottom slot, on top of the first popup.
        /// </summary>
        private static double GetTopFrom()
        {
            double topFrom = SystemParameters.WorkArea.Bottom - 10;
            //根据实际需求定义弹出窗口的起始位置.
            while (_dialog.Any(o => o.TopFrom == topFrom))
            {
                topFrom = topFrom - 195;
            }
            if (topFrom <= 0)
                topFrom = SystemParameters.WorkArea.Bottom - 10;
            return topFrom;
        }

        /// <summary>
        /// Uses the same scheme with a 136-unit step (125 + 10 + 1); for example, Bottom 1040 gives
        /// slots 1030, 894 and 758.
        /// </summary>
        private static double GetTopFroms()
        {
            double topFroms = SystemParameters.WorkArea.Bottom - 10;
            //根据实际需求定义弹出窗口的起始位置.
            while (_dialogs.Any(o => o.topFroms == topFroms))
            {
                topFroms = topFroms - 125 - 10 - 1;
            }
            if (topFroms <= 0)
                topFroms = SystemParameters.WorkArea.Bottom - 10;
            return topFroms;
        }
    }
}

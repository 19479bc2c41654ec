/*
 * Shows details of a newer release of the export tax refund filing program and, on request,
 * downloads and installs it. The constructor looks up the latest version online and builds the
 * release folder name from it. It also resolves the install directory and loads the release's XML
 * info file from object storage into two DataSets. All of these go into shared static
 * FrameworkInfomation state, from which Loading fills the labels. The update button runs
 * Frm_NewUpdate_Load, which downloads the release zip in 100 KB parts through GetObjectPartly,
 * unpacks it, refreshes the updater program and launches it through StartProcess. Throughout, ver
 * chooses between two storage folders, version row ids and executable names.
 */
using IxteRix.Common;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Xml;

namespace IxteRix
{
    /// <summary>
    /// UpdateInfoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateInfoWindow : Window
    {
        /// <summary>
        /// Storage folder picked by ver in Frm_NewUpdate_Load; combined with NewSysVerUrl to build
        /// the zip's object key.
        /// </summary>
        private string url;
        public string type = "1";
        /// <summary>
        /// "1" selects the Offline* folder, the Offline* version row id and TSSB.exe; any other
        /// value selects NewSysVerFol, LocalSysVersionType and TSSB_BD.exe.
        /// </summary>
        public string ver = "1";
        public string areacode = "";
        /// <summary>
        /// Both start as empty DataSets, so Loading can test them even when the shared DataSets
        /// fail the check below and are never copied in.
        /// </summary>
        private DataSet dsSysVarHead = new DataSet();
        private DataSet dsSysVar = new DataSet();

        private string baseVer = string.Empty;

        public UpdateInfoWindow(string _type, string _ver, string _areacode)
        {
            this.type = _type;
            this.ver = _ver;
            InitializeComponent();
            // Every value set below is written to static FrameworkInfomation members, because
            // Frm_NewUpdate_Load reads them back later instead of taking parameters.
            var client = new Tssb();
            if (ver == "1")
            {
                string Name = string.Empty; //获取名称
                if ("1".Equals(type))
                {
                    //生产
                    Name = "生产企业离线出口退税申报软件";
                    // The looked-up version becomes the release folder name; for example, "1.0.14"
                    // yields "TSSB_SC_1.0.14" in this branch.
                    FrameworkInfomation.NewSysVersion = client.GetOnlineInfo(_areacode, 4);
                    FrameworkInfomation.NewSysVerUrl = "TSSB_SC_" + FrameworkInfomation.NewSysVersion;
                }
                else
                {
                    //外贸TSSB_WM_1.0.14
                    Name = "外贸企业离线出口退税申报软件";
                    FrameworkInfomation.NewSysVersion = client.GetOnlineInfo(_areacode, 5);
                    FrameworkInfomation.NewSysVerUrl = "TSSB_WM_" + FrameworkInfomation.NewSysVersion;
                }
                NameText.Text = Name;
                string serviceFolder = FrameworkInfomation.OfflineNewSysVerFol;
                // A trailing backslash is appended so later code can concatenate file and folder
                // names directly onto SbxtAppBase.
                FrameworkInfomation.SbxtAppBase = client.GetTssbPath(Name) + "\\";
                XmlDocument xd = new XmlDocument();
                // With a null resolver, external references inside the downloaded XML are not
                // fetched while it is parsed.
                xd.XmlResolver = null;
                // The info file's key is folder/NewSysVerUrl/GetXmlInfoFileName, so the XML always
                // comes from the same folder that holds the zip.
                xd.LoadXml(AliOss.GetObject(FrameworkInfomation.BucketName, serviceFolder + "/" + FrameworkInfomation.NewSysVerUrl + "/" + FrameworkInfomation.GetXmlInfoFileName));
                FrameworkInfomation.DsSysVarHead = AliOss.ConvertXMLToDataSet(xd, "head", "");
                // Only the data row whose id equals the local version type is kept, so the version
                // table read in Loading belongs to that row.
                FrameworkInfomation.DsSysVar = AliOss.ConvertXMLToDataSet(xd, "data", "row[@id='" + FrameworkInfomation.OfflineLocalSysVersionType + "']");
                // Loading runs only when both DataSets parsed with at least one table; otherwise
                // the description fields are left unfilled.
                if (FrameworkInfomation.DsSysVarHead != null && FrameworkInfomation.DsSysVarHead.Tables.Count > 0 && FrameworkInfomation.DsSysVar != null && FrameworkInfomation.DsSysVar.Tables.Count > 0)
                {
                    this.dsSysVarHead = FrameworkInfomation.DsSysVarHead;
                    this.dsSysVar = FrameworkInfomation.DsSysVar;
                    this.Loading(ver, type);
                }

            }
            else
            {
                string Name;
                if ("1".Equals(type))
                {
                    //生产
                    Name = "生产企业出口退税申报系统";

                    //版本说明
                    this.newVersionText.Text = FrameworkInfomation.NewSysVersion = client.GetOnlineInfo(_areacode, 2);
                    NameText.Text = Name;
                    FrameworkInfomation.NewSysVerUrl = "TSSB_SC_" + FrameworkInfomation.NewSysVersion;
                }
                else
                {
                    //外贸TSSB_WM_1.0.14
                    Name = "外贸企业出口退税申报系统";
                    this.newVersionText.Text = FrameworkInfomation.NewSysVersion = client.GetOnlineInfo(_areacode, 3);
                    NameText.Text = Name;
                    FrameworkInfomation.NewSysVerUrl = "TSSB_WM_" + FrameworkInfomation.NewSysVersion;
                }

                // Same steps as the ver "1" branch, but with the NewSysVerFol folder and
                // LocalSysVersionType row id. The version text comes straight from the online
                // lookup rather than from config.
                string serviceFolder = FrameworkInfomation.NewSysVerFol;
                FrameworkInfomation.SbxtAppBase = client.GetTssbPath(Name) + "\\";

                XmlDocument xd = new XmlDocument();
                xd.XmlResolver = null;
                xd.LoadXml(AliOss.GetObject(FrameworkInfomation.BucketName, serviceFolder + "/" + FrameworkInfomation.NewSysVerUrl + "/" + FrameworkInfomation.GetXmlInfoFileName));
                FrameworkInfomation.DsSysVarHead = AliOss.ConvertXMLToDataSet(xd, "head", "");
                FrameworkInfomation.DsSysVar = AliOss.ConvertXMLToDataSet(xd, "data", "row[@id='" + FrameworkInfomation.LocalSysVersionType + "']");

                if (FrameworkInfomation.DsSysVarHead != null && FrameworkInfomation.DsSysVarHead.Tables.Count > 0 && FrameworkInfomation.DsSysVar != null && FrameworkInfomation.DsSysVar.Tables.Count > 0)
                {
                    this.dsSysVarHead = FrameworkInfomation.DsSysVarHead;
                    this.dsSysVar = FrameworkInfomation.DsSysVar;
                    this.Loading(ver, type);
                }
            }
        }

        /// <summary>
        /// Fills baseVer, the version label, the change log and the date label from the DataSets
        /// loaded by the constructor. It does nothing without internet or without a "head" table.
        /// </summary>
        private void Loading(string ver, string type)
        {
            try
            {
                if (AliOss.IsConnectedInternet())
                {
                    if (dsSysVarHead.Tables["head"] != null)
                    {
                        if (ver == "1")
                        {
                            if ("1".Equals(type))
                            {
                                this.baseVer = dsSysVarHead.Tables["head"].Rows[0]["baseVer"].ToString();
                                this.newVersionText.Text = IxteRix.Common.CommonTypeAndFunctions.config("lxsbxt_sc_showversion");
                                // Single quotes in the version are doubled so the DataTable filter
                                // stays a valid string literal; for example, 1.0'1 becomes
                                // '1.0''1'.
                                DataRow[] dr = this.dsSysVar.Tables["version"].Select(" versionnum = '" + (FrameworkInfomation.NewSysVersion ?? string.Empty).Replace("'", "''") + "'");
                                // The log text stores line breaks as the two characters backslash
                                // and n; they are turned into real newlines for display.
                                this.updateDesc.Text = dr[0]["log"].ToString().Replace(@"\n", "\n").TrimStart();
                                this.opDateText.Text = IxteRix.Common.CommonTypeAndFunctions.config("lxsbxt_sc_opdate");
                            }
                            else
                            {
                                this.baseVer = dsSysVarHead.Tables["head"].Rows[0]["baseVer"].ToString();

                                this.newVersionText.Text = IxteRix.Common.CommonTypeAndFunctions.config("lxsbxt_wm_showversion");

                                DataRow[] dr = this.dsSysVar.Tables["version"].Select(" versionnum = '" + (FrameworkInfomation.NewSysVersion ?? string.Empty).Replace("'", "''") + "'");
                                this.updateDesc.Text = dr[0]["log"].ToString().Replace(@"\n", "\n").TrimStart();
                                this.opDateText.Text = IxteRix.Common.CommonTypeAndFunctions.config("lxsbxt_wm_opdate");
                            }
                        }
                        else
                        {
                            this.baseVer = dsSysVarHead.Tables["head"].Rows[0]["baseVer"].ToString();

                            DataRow[] dr = this.dsSysVar.Tables["version"].Select(" versionnum = '" + (FrameworkInfomation.NewSysVersion ?? string.Empty).Replace("'", "''") + "'");
                            this.updateDesc.Text = dr[0]["log"].ToString().Replace(@"\n", "\n").TrimStart();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is only logged and the window stays open. For example, a version
                // with no matching row makes dr[0] throw and lands here.
                IxteRix.Common.LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// The description panel is swapped for the progress panel before the update runs
        /// synchronously on the UI thread.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            updatedescC.Visibility = Visibility.Collapsed;
            updateing.Visibility = Visibility.Visible;
            Frm_NewUpdate_Load(type, ver, areacode);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Sys_Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 窗体静默升级
        /// </summary>
        /// <param name="_type"></param>
        /// <param name="_ver"></param>
        /// <param name="_areacode"></param>
        private void Frm_NewUpdate_Load(string _type, string _ver, string _areacode)
        {
            //网络可用
            if (!AliOss.IsConnectedInternet())
            {
                //没有可用网络
                return;
            }
            try
            {
                // Passed to the updater as arguments: the local update folder, the executable name
                // and that executable's full path.
                object[] pc = new object[3];
                if (ver == "1")
                {
                    url = FrameworkInfomation.OfflineNewSysVerFol;
                    pc[0] = FrameworkInfomation.SbxtAppBase + FrameworkInfomation.LocalFilePathName;
                    pc[1] = "TSSB.exe";
                    pc[2] = FrameworkInfomation.SbxtAppBase + "TSSB.exe";
                }
                else
                {
                    url = FrameworkInfomation.NewSysVerFol;
                    pc[0] = FrameworkInfomation.SbxtAppBase + FrameworkInfomation.LocalFilePathName;
                    pc[1] = "TSSB_BD.exe";
                    pc[2] = FrameworkInfomation.SbxtAppBase + "TSSB_BD.exe";
                }
                // The object size is fetched first, because GetObjectPartly needs the total length
                // to split the download into parts.
                GetObjectPartly(FrameworkInfomation.BucketName, url + "/" + FrameworkInfomation.NewSysVerUrl + "/" + FrameworkInfomation.NewSysVerUrl + ".zip", AliOss.GetDir(FrameworkInfomation.SbxtAppBase + FrameworkInfomation.LocalFilePathName) + "\\" + FrameworkInfomation.NewSysVerUrl + ".zip", AliOss.GetObjectSize(FrameworkInfomation.BucketName, url + "/" + FrameworkInfomation.NewSysVerUrl + "/" + FrameworkInfomation.NewSysVerUrl + ".zip"));
                labInfo.Text = "正在处理升级文件";
                // Unpacks the downloaded zip into the local update folder under SbxtAppBase.
                AliOss.UnSysZip(new object[] { FrameworkInfomation.SbxtAppBase + FrameworkInfomation.LocalFilePathName + "\\" + FrameworkInfomation.NewSysVerUrl + ".zip", FrameworkInfomation.SbxtAppBase + FrameworkInfomation.LocalFilePathName });
                //检查升级程序是否存在
                if (File.Exists(FrameworkInfomation.SbxtAppBase + FrameworkInfomation.LocalFilePathName + "\\" + FrameworkInfomation.UpdateSysAppName))
                {
                    // The extracted updater overwrites the copy in the install root, since the
                    // root copy is what gets launched below. The extracted copy is then deleted,
                    // and failures are ignored.
                    labInfo.Text = "正在更新升级程序";
                    //覆盖升级程序
                    System.IO.File.Copy(FrameworkInfomation.SbxtAppBase + FrameworkInfomation.LocalFilePathName + "\\" + FrameworkInfomation.UpdateSysAppName, FrameworkInfomation.SbxtAppBase + "\\" + FrameworkInfomation.UpdateSysAppName, true);
                    try
                    {
                        File.Delete(FrameworkInfomation.SbxtAppBase + FrameworkInfomation.LocalFilePathName + "\\" + FrameworkInfomation.UpdateSysAppName);
                    }
                    catch (Exception) { }
                }
                // Failure to remove the zip is ignored so it cannot stop the updater from
                // starting.
                try
                {
                    File.Delete(FrameworkInfomation.SbxtAppBase + FrameworkInfomation.LocalFilePathName + "\\" + FrameworkInfomation.NewSysVerUrl + ".zip");
                }
                catch (Exception) { }
                // The window closes only if the updater process started; otherwise the manual
                // download option is shown.
                if (StartProcess(FrameworkInfomation.SbxtAppBase + FrameworkInfomation.UpdateSysAppName, pc))
                {
                    this.Close();
                }
                else
                {
                    load_bd.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                // Any download, unzip or copy error is logged and the manual download option is
                // shown instead.
                IxteRix.Common.LogHelper.LogError(ex);
                load_bd.Visibility = Visibility.Visible;
                return;
            }
        }

        /// <summary>
        /// Writes the object to localFilePath in 102400-byte ranges, passing the same buffered
        /// stream to each AliOss.Download call and updating the progress labels after every part.
        /// </summary>
        public void GetObjectPartly(string bucketName, string key, string localFilePath, long fileLength)
        {
            labInfo.Text = "正在准备下载升级文件";
            using (FileStream fs = new FileStream(localFilePath, FileMode.Create))
            {
                BufferedStream bs = new BufferedStream(fs);
                int partCount = AliOss.CalPartCount(fileLength, 102400L);
                lblwjdx.Text = "文件大小：" + (fileLength / 1024).ToString() + " KB";
                labInfo.Text = "升级文件下载中";
                for (int i = 0; i < partCount; i++)
                {
                    int begin = 102400 * i;
                    // The range end is inclusive and the last part is cut to what remains. With
                    // fileLength 250000, the parts are 0–102399, 102400–204799 and 204800–249999.
                    long end = 102400 * i + (102400 < (fileLength - begin) ? 102400 : (fileLength - begin)) - 1;
                    AliOss.Download(bs, begin, end, localFilePath, bucketName, key);
                    // Integer percent of parts done. With 3 parts it shows 33, 66, 100; with more
                    // than 100 parts the first value would be 0, so it is raised to 1.
                    progressBar1.Value = (((((i + 1) * 100) / partCount) < 1) ? 1
                        : (Convert.ToInt32(((i + 1) * 100) / partCount)));
                    lblyxz.Text = "已下载：" + (end / 1024).ToString() + " KB";
                    labywc.Text = "已完成：" + (((((i + 1) * 100) / partCount) < 1) ? 1
                        : (Convert.ToInt32(((i + 1) * 100) / partCount))) + " %";
                    // Lets pending window messages run between parts so the labels and progress
                    // bar repaint during this synchronous loop.
                    System.Windows.Forms.Application.DoEvents();
                }
                // Pushes any bytes still held in the buffer into the file before the FileStream is
                // disposed.
                bs.Flush();
                progressBar1.Value = 100;
                labInfo.Text = "升级文件下载完成";
                IxteRix.Common.LogHelper.LogInfo("申报系统升级文件下载完成！");
            }
        }
        /// <summary>
        /// 开启进程（有参数，无参数）
        /// </summary>
        /// <param name="path">路径</param>
        /// <param name="param">参数</param>
        /// <returns></returns>
        public static bool StartProcess(string path, object[] param)
        {
            // Starts path directly, not through the shell, with no window, and passes the params
            // joined by semicolons. It returns whether Start succeeded, or false after logging any
            // exception.
            try
            {
                //定义程序类和开始信息
                Process p = new Process();
                p.StartInfo.FileName = path;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                //定义参数变量
                string args = string.Empty;
                if (param != null && param.Length > 0)
                {
                    args = "";
                    foreach (object pNo in param)
                    {
                        // For example, {A, "TSSB.exe", B} becomes "A;TSSB.exe;B" once the trailing
                        // semicolon is trimmed. A null element throws here and the method returns
                        // false.
                        args += pNo.ToString() + ";";
                    }
                    args = args.TrimEnd(';');
                }
                // Arguments are set only when at least one parameter produced text.
                if (args != string.Empty && args != "")
                    p.StartInfo.Arguments = args;
                if (p.Start())//启动进程
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                //写入日志
                LogHelper.LogError(ex);
                return false;
            }
        }

        private void ProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

        }

        /// <summary>
        /// 出现下载问题，点击此处进行手动下载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void linkDmsite_Click(object sender, RoutedEventArgs e)
        {
            // Opens the manual download page through the shell and closes the window.
            System.Diagnostics.Process.Start("http://www.taxrefund.com.cn/other/download.html");
            this.Close();
        }
    }
}

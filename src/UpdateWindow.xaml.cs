/*
 * Downloads and installs a new version of a desktop filing program. The constructor picks the
 * product and online version from the two flags and stores the resulting name and path parts in
 * shared `FrameworkInfomation` static fields. Once the window has loaded, `Frm_NewUpdate_Load`
 * reads those fields to download the version's zip from Aliyun OSS in 100 KB parts, unpack it, and
 * refresh the updater executable. It then launches that updater through `StartProcess` and closes
 * the window. If the updater cannot be started, or any step throws, the `load_bd` element is shown
 * instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IxteRix.Common;
using System.Diagnostics;
using System.IO;
using System.Windows.Threading;

namespace IxteRix
{
    /// <summary>
    /// UpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateWindow : Window
    {

        public string type = "";
        public string ver = "";
        //地区
        public string areacode = "";
        /// <summary>
        /// `_type` of "1" selects the production-enterprise product and anything else the
        /// foreign-trade one; `_ver` of "1" selects the offline edition. `areacode` is stored
        /// wrapped as "1" + code + "0000", e.g. "32" becomes "1320000", but the online lookups
        /// receive the raw `_areacode`.
        /// </summary>
        public UpdateWindow(string _type, string _ver,string _areacode)
        {
            InitializeComponent();
            type = _type;
            ver = _ver;
            areacode = "1"+_areacode + "0000";          
            //安装新的申报系统：取最新版本、下载目录和安装目录
            var client = new Tssb();
            string Name;
            if (ver == "1")
            {
                Name = "1".Equals(type) ? "生产企业离线出口退税申报软件" : "外贸企业离线出口退税申报软件";
                // The lookup code is 4 or 5 for the offline edition, and 2 or 3 below for the
                // other edition, depending on `type`.
                FrameworkInfomation.NewSysVersion = client.GetOnlineInfo(_areacode, "1".Equals(type) ? 4 : 5);
            }
            else
            {
                Name = "1".Equals(type) ? "生产企业出口退税申报系统" : "外贸企业出口退税申报系统";
                FrameworkInfomation.NewSysVersion = client.GetOnlineInfo(_areacode, "1".Equals(type) ? 2 : 3);
            }
            // This name serves both as the remote folder and as the zip file name, e.g. prefix
            // "TSSB_SC_" plus the returned version.
            FrameworkInfomation.NewSysVerUrl = ("1".Equals(type) ? "TSSB_SC_" : "TSSB_WM_") + FrameworkInfomation.NewSysVersion;
            FrameworkInfomation.SbxtAppBase = client.GetTssbPath(Name) + "\\";
            // The download runs on Loaded rather than in the constructor, so the labels and
            // progress bar can update while it runs.
            this.Loaded += new RoutedEventHandler(Window_Loaded);
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Frm_NewUpdate_Load();

        }

        private string url;

        private void Frm_NewUpdate_Load()
        {
            
            // With no internet connection, the window stays open with no message and nothing is
            // downloaded.
            if (!AliOss.IsConnectedInternet())
            {
                return;
            }
            try
            {
                if (ver == "1")
                {
                    // The remote root folder depends on the edition, matching the choice made in
                    // the constructor.
                    url = FrameworkInfomation.OfflineNewSysVerFol;
                }
                else
                {
                    url = FrameworkInfomation.NewSysVerFol;
                }
                //如果要使用这个函数，先调用 AliOss.GetObjectSize() 获取object大小再分片传递
                
                GetObjectPartly(FrameworkInfomation.BucketName, url + "/" + FrameworkInfomation.NewSysVerUrl+"/" + FrameworkInfomation.NewSysVerUrl + ".zip", AliOss.GetDir(FrameworkInfomation.SbxtAppBase + FrameworkInfomation.LocalFilePathName) + "\\" + FrameworkInfomation.NewSysVerUrl + ".zip", AliOss.GetObjectSize(FrameworkInfomation.BucketName,url + "/" + FrameworkInfomation.NewSysVerUrl+"/" + FrameworkInfomation.NewSysVerUrl + ".zip"));
                
                labInfo.Text = "正在处理升级文件";
                //处理升级文件解压到对应目录
                AliOss.UnSysZip(new object[] { FrameworkInfomation.SbxtAppBase + FrameworkInfomation.LocalFilePathName + "\\" + FrameworkInfomation.NewSysVerUrl + ".zip", FrameworkInfomation.SbxtAppBase + FrameworkInfomation.LocalFilePathName });
                //替换升级自动升级程序
                if (System.IO.File.Exists(FrameworkInfomation.SbxtAppBase + FrameworkInfomation.LocalFilePathName + "\\" + FrameworkInfomation.UpdateSysAppName))
                {
                    labInfo.Text = "正在更新升级程序";
                    // The new updater is copied over the one in the install root before that copy
                    // is launched below. Deleting the extracted copy is best-effort, and failures
                    // are ignored.
                    System.IO.File.Copy(FrameworkInfomation.SbxtAppBase + FrameworkInfomation.LocalFilePathName + "\\" + FrameworkInfomation.UpdateSysAppName, FrameworkInfomation.SbxtAppBase + "\\" + FrameworkInfomation.UpdateSysAppName, true);
                    try
                    {
                        System.IO.File.Delete(FrameworkInfomation.SbxtAppBase + FrameworkInfomation.LocalFilePathName + "\\" + FrameworkInfomation.UpdateSysAppName);
                    }
                    catch
                    {
                    }
                }
                try
                {
                    System.IO.File.Delete(FrameworkInfomation.SbxtAppBase + FrameworkInfomation.LocalFilePathName + "\\" + FrameworkInfomation.NewSysVerUrl + ".zip");
                }
                catch
                {
                }
                //启动替换自动更新程序
                object[] obj = new object[3];
                // These three values become one ';'-separated argument string: the extraction
                // folder, the main executable name, and its full path in the install root.
                obj[0] = FrameworkInfomation.SbxtAppBase + FrameworkInfomation.LocalFilePathName;
                obj[1] = "TSSB_BD.exe";
                obj[2] = FrameworkInfomation.SbxtAppBase + "TSSB_BD.exe";
                if (StartProcess(FrameworkInfomation.SbxtAppBase + FrameworkInfomation.UpdateSysAppName, obj))
                {
                    // The window closes only when the process reports it started. Otherwise
                    // `load_bd` is shown, presumably as a way out for the user.
                    Close();
                }
                else
                {
                    load_bd.Visibility = Visibility.Visible;
                }
            }
            catch(Exception ex)
            {
                LogHelper.LogError(ex);
                load_bd.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 调动阿里云OSS处理升级使用-进度条
        /// </summary>
        /// <param name="bucketName">阿里云容器名称</param>
        /// <param name="key">对象Object</param>
        /// <param name="localFilePath">本地文件路径</param>
        /// <param name="fileLength">文件大小</param>
        public void GetObjectPartly(string bucketName, string key, string localFilePath, long fileLength)
        {
            labInfo.Text = "正在准备下载升级文件";
            // `FileMode.Create` truncates any earlier partial download. Each part is written
            // through `bs`, which is flushed only after the loop.
            using (FileStream fs = new FileStream(localFilePath, FileMode.Create))
            {

                BufferedStream bs = new BufferedStream(fs);
                // Each part is 102400 bytes, and the last part takes the remainder.
                int partCount = AliOss.CalPartCount(fileLength, 102400);
                lblwjdx.Text = "文件大小：" + (fileLength / 1024).ToString() + " KB";
                labInfo.Text = "升级文件下载中";
                for (int i = 0; i < partCount; i++)
                {
                    int start = 102400 * i;
                    // `end` is an inclusive byte index. For a 250000-byte file at i = 2, start is
                    // 204800 and the remainder is 45200, so end = 249999.
                    long end = start + (102400 < (fileLength - start) ? 102400 : (fileLength - start)) - 1;
                    AliOss.Download(bs, start, end, localFilePath, bucketName, key);
                    // This uses integer percent with a floor of 1. With 3 parts it shows 33, 66
                    // and 100, and with 300 parts the first part would give 0, which is raised to
                    // 1.
                    progressBar1.Value = ((i + 1) * 100 / partCount < 1 ? 1 : Convert.ToInt32((i + 1) * 100 / partCount));
                    // This shows the last byte index downloaded so far, in whole KB.
                    lblyxz.Text = "已下载：" + (end / 1024).ToString() + " KB";
                    labywc.Text = "已完成：" + ((i + 1) * 100 / partCount < 1 ? 1 : Convert.ToInt32((i + 1) * 100 / partCount)) + " %";
                    // The loop runs on the UI thread. Pumping messages here lets the labels and
                    // progress bar repaint between parts.
                    System.Windows.Forms.Application.DoEvents();
                }
                bs.Flush();
                progressBar1.Value = 100;
                labInfo.Text = "升级文件下载完成";
                LogHelper.LogInfo("申报系统升级文件下载完成！");
            }
        }

        /// <summary>
        /// 启动进程
        /// </summary>
        public static bool StartProcess(string path, object[] param)
        {
            try
            {
                Process p = new Process();
                p.StartInfo.FileName = path;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                string args = string.Empty;

                if (param != null && param.Length > 0)
                {
                    args = "";
                    foreach (object item in param)
                    {

                        // Each item goes through `ToString`, so a null element throws and makes
                        // the method return false.
                        args += item.ToString() + ";";

                    }
                    // Only the trailing separator is removed. For example, {"a", "b"} becomes
                    // "a;b".
                    args = args.TrimEnd(';');
                }

                if (args != string.Empty && args != "")
                {
                    p.StartInfo.Arguments = args;
                }
                if (p.Start())
                {

                    return true;
                }
                else
                {

                    return false;
                }
            }
            catch (Exception err)
            {
                LogHelper.LogError(err);
                return false;
            }
        }

        private void ProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void linkDmsite_Click(object sender, RoutedEventArgs e)
        {
            // Opens the vendor's download page, then closes the window.
            System.Diagnostics.Process.Start("http://www.vendor-site.example/other/download.html");
            Close();
        }
    }
}
